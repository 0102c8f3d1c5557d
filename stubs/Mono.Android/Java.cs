// Stand-in for Mono.Android: Java.Util.UUID, Java.IO files and streams, Java.Nio paths, Java.Net.URI.
using System;
using System.Collections.Generic;

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object, IEquatable<UUID>
	{
		readonly Guid _value;

		UUID(Guid value) { _value = value; }

		/// <summary>
		/// Guid.Parse also accepts forms such as braces or no hyphens and throws FormatException on
		/// bad text; Java's UUID.fromString throws IllegalArgumentException instead.
		/// </summary>
		public static UUID FromString(string name) => new UUID(Guid.Parse(name));

		public override string ToString() => _value.ToString("D").ToLowerInvariant();
		public bool Equals(UUID other) => other is not null && other._value == _value;
		public override bool Equals(object obj) => Equals(obj as UUID);
		public override int GetHashCode() => _value.GetHashCode();
		public static bool operator ==(UUID a, UUID b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(UUID a, UUID b) => !(a == b);
	}
}

namespace Java.Net
{
	public sealed class URI : Java.Lang.Object
	{
		readonly string _text;
		public URI(string text) { _text = text; }
		public override string ToString() => _text;
	}
}

namespace Java.Nio.FileNio
{
	public interface IPath
	{
		IPath ToAbsolutePath();
		Java.Net.URI ToUri();
	}

	sealed class FilePath : IPath
	{
		readonly string _path;
		internal FilePath(string path) { _path = path; }
		public IPath ToAbsolutePath() => new FilePath(System.IO.Path.GetFullPath(_path));
		public Java.Net.URI ToUri() => new Java.Net.URI(new System.Uri(System.IO.Path.GetFullPath(_path)).AbsoluteUri);
		public override string ToString() => _path;
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		static readonly List<string> s_deleteOnExit = new List<string>();

		public File(string pathname) { Path = pathname; }
		public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string Name => System.IO.Path.GetFileName(Path);
		public bool IsDirectory => System.IO.Directory.Exists(Path);
		public bool IsFile => System.IO.File.Exists(Path);

		public long FreeSpace
		{
			get
			{
				var dir = System.IO.Directory.Exists(Path) ? Path : System.IO.Path.GetDirectoryName(AbsolutePath);
				return new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(dir)) ?? "/").AvailableFreeSpace;
			}
		}

		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

		public bool CreateNewFile()
		{
			if (Exists()) return false;
			var dir = System.IO.Path.GetDirectoryName(AbsolutePath);
			if (!System.IO.Directory.Exists(dir)) throw new IOException("No such directory: " + dir);
			System.IO.File.WriteAllBytes(Path, Array.Empty<byte>());
			return true;
		}

		public bool Delete()
		{
			if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
			if (System.IO.Directory.Exists(Path)) { try { System.IO.Directory.Delete(Path); return true; } catch (System.IO.IOException) { return false; } }
			return false;
		}

		public void DeleteOnExit()
		{
			lock (s_deleteOnExit)
			{
				if (s_deleteOnExit.Count == 0)
				{
					// At process exit the handler deletes only files, so a directory queued here
					// stays; Java's deleteOnExit also removes directories.
					AppDomain.CurrentDomain.ProcessExit += (s, e) => {
						lock (s_deleteOnExit)
							foreach (var p in s_deleteOnExit)
								try { if (System.IO.File.Exists(p)) System.IO.File.Delete(p); } catch (Exception) { }
					};
				}
				var full = AbsolutePath;
				if (!s_deleteOnExit.Contains(full)) s_deleteOnExit.Add(full);
			}
		}

		public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;

		public Java.Nio.FileNio.IPath ToPath() => new Java.Nio.FileNio.FilePath(Path);

		public override string ToString() => Path;
	}

	public class IOException : Exception
	{
		public IOException(string message) : base(message) { }
	}

	public class FileOutputStream : Java.Lang.Object
	{
		System.IO.FileStream _stream;

		public FileOutputStream(File file) : this(file, false) { }

		public FileOutputStream(File file, bool append)
		{
			_stream = new System.IO.FileStream(file.Path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write);
		}

		public void Write(byte[] buffer) => _stream.Write(buffer, 0, buffer.Length);
		public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
		public void Flush() => _stream.Flush();
		public void Close() => Dispose();

		protected override void Dispose(bool disposing)
		{
			_stream?.Dispose();
			_stream = null;
		}
	}
}
