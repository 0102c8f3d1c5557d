// Stand-in for Mono.Android: Android.Runtime attributes and handle plumbing, Java.Lang.Object.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
		public string Name { get; }
		public string Signature { get; }
		public string Connector { get; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public static class ResourceIdManager
	{
		// Resource ids are fixed constants here; nothing to rewrite.
		public static void UpdateIdValues() { }
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}
}

namespace Java.Lang
{
	using Android.Runtime;

	public class Object : IJavaObject
	{
		static long s_next;

		public Object() { Handle = new IntPtr(System.Threading.Interlocked.Increment(ref s_next)); }

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			// Ignores transfer; Mono.Android takes ownership of the JNI reference as transfer
			// says.
			Handle = handle != IntPtr.Zero ? handle : new IntPtr(System.Threading.Interlocked.Increment(ref s_next));
		}

		public IntPtr Handle { get; private set; }

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Handle stays set after disposal, unlike Mono.Android, which clears it.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed) return;
			IsDisposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
	}
}
