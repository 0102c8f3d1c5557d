// Stand-in for Mono.Android: Android.OS (Bundle, Build, Environment, parcelables).
using System.Collections.Generic;

namespace Android.OS
{
	public interface IParcelable { }

	public enum BuildVersionCodes
	{
		Base = 1, Froyo = 8, Gingerbread = 9, Honeycomb = 11, IceCreamSandwich = 14, JellyBean = 16, JellyBeanMr2 = 18,
		Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32,
		Tiramisu = 33, UpsideDownCake = 34,
	}

	public static class Build
	{
		public const string Manufacturer = "CYMENIA";
		public const string Model = "Linux host";

		public static class VERSION
		{
			/// <summary>
			/// This stub fixes the level at API 34 (release "14") on every host; Android reports
			/// the level of the running device.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string Release => "14";
		}

		public static class VERSION_CODES
		{
			public const BuildVersionCodes Froyo = BuildVersionCodes.Froyo;
			public const BuildVersionCodes M = BuildVersionCodes.M;
			public const BuildVersionCodes O = BuildVersionCodes.O;
			public const BuildVersionCodes P = BuildVersionCodes.P;
			public const BuildVersionCodes Q = BuildVersionCodes.Q;
			public const BuildVersionCodes R = BuildVersionCodes.R;
			public const BuildVersionCodes S = BuildVersionCodes.S;
		}
	}

	/// <summary>
	/// This bundle stores only strings, so other value types from the real Bundle cannot be put in.
	/// </summary>
	public class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public bool ContainsKey(string key) => _values.ContainsKey(key);
		public void PutString(string key, string value) => _values[key] = value;
		public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
		public int Size() => _values.Count;
	}

	public sealed class ParcelUuid : Java.Lang.Object, IParcelable
	{
		public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
		public Java.Util.UUID Uuid { get; }
		public static ParcelUuid FromString(string uuid) => new ParcelUuid(Java.Util.UUID.FromString(uuid));
		public override string ToString() => Uuid.ToString();
		public override bool Equals(object obj) => obj is ParcelUuid p && p.Uuid == Uuid;
		public override int GetHashCode() => Uuid.GetHashCode();
	}

	public static class Environment
	{
		/// <summary>The app data root, $CYMENIA_APP_DIR.</summary>
		public static Java.IO.File DataDirectory => new Java.IO.File(Android.App.HostEnvironment.AppDir);
	}
}
