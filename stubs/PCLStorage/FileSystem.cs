// Stand-in for PCLStorage: the local storage folder (the app's files dir under $CYMENIA_APP_DIR).
using System;
using System.IO;

namespace PCLStorage
{
	public interface IFolder
	{
		string Name { get; }
		string Path { get; }
	}

	public interface IFileSystem
	{
		IFolder LocalStorage { get; }
	}

	public static class FileSystem
	{
		static readonly Lazy<IFileSystem> s_current = new Lazy<IFileSystem>(() => new AndroidFileSystem());

		public static IFileSystem Current => s_current.Value;
	}

	class AndroidFileSystem : IFileSystem
	{
		public IFolder LocalStorage => new Folder(Path.Combine(Android.App.HostEnvironment.AppDir, "files"));
	}

	class Folder : IFolder
	{
		public Folder(string path) { Directory.CreateDirectory(path); Path = path; }
		public string Name => System.IO.Path.GetFileName(Path);
		public string Path { get; }
	}
}
