// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and the platform services that let Xamarin.Forms run headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static global::Android.Content.Context Context { get; private set; }

		/// <summary>
		/// Sets Device.PlatformServices (main-thread loop, timers, named sizes, ...), Device.Info and
		/// the DependencyService entries Application needs. The calling thread becomes the main
		/// thread unless the host already made one.
		/// </summary>
		public static void Init(global::Android.Content.Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;

			if (Looper.MainLooper.Thread == null || !Looper.MainLooper.Thread.IsAlive) Looper.PrepareMainLooper();

			Device.PlatformServices = new AndroidPlatformServices(activity);
			Device.Info = new AndroidDeviceInfo();
			// Always a phone, where Xamarin.Forms on Android picks Tablet when the smallest screen
			// width is at least 600 dp.
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlags(Array.Empty<string>());
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, PropertiesDeserializer>();
			Registrar.RegisterAll(new[] { typeof(ExportFontAttribute) });
			IsInitialized = true;
		}
	}

	sealed class AndroidPlatformServices : IPlatformServices
	{
		readonly global::Android.Content.Context _context;
		Assembly[] _assemblies;

		public AndroidPlatformServices(global::Android.Content.Context context) { _context = context; }

		public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

		public string RuntimePlatform => Device.Android;

		/// <summary>
		/// Follows the host's night-mode flag instead of the UI mode in the Android configuration.
		/// </summary>
		public OSAppTheme RequestedTheme => HostEnvironment.NightMode ? OSAppTheme.Dark : OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			void Tick()
			{
				if (callback()) Looper.MainLooper.PostDelayed(Tick, interval);
			}
			Looper.MainLooper.PostDelayed(Tick, interval);
		}

		public Ticker CreateTicker() => new LooperTicker();

		/// <summary>The loaded assemblies, after loading everything the entry assembly references.</summary>
		public Assembly[] GetAssemblies()
		{
			if (_assemblies == null)
			{
				var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
				var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				while (pending.Count > 0)
				{
					foreach (var name in pending.Dequeue().GetReferencedAssemblies())
					{
						if (!seen.Add(name.Name) || name.Name.StartsWith("System", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
						try { pending.Enqueue(Assembly.Load(name)); } catch (Exception) { }
					}
				}
				_assemblies = AppDomain.CurrentDomain.GetAssemblies();
			}
			return _assemblies;
		}

		public string GetHash(string input) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Default:
					return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ||
						typeof(SearchBar).IsAssignableFrom(targetElementType) || typeof(Picker).IsAssignableFrom(targetElementType) ? 18 : 14;
				case NamedSize.Micro: return useOldSizes ? 9 : 10;
				case NamedSize.Small: return useOldSizes ? 11 : 14;
				case NamedSize.Medium: return useOldSizes ? 14 : 17;
				case NamedSize.Large: return useOldSizes ? 18 : 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Title: return 24;
				default: throw new ArgumentOutOfRangeException(nameof(size));
			}
		}

		/// <summary>
		/// Always Color.Default, where Xamarin.Forms on Android maps named platform colors to
		/// Android system colors.
		/// </summary>
		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using var client = new HttpClient();
			var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false) : null;
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(_context.FilesDir.Path, ".isolated"));

		/// <summary>
		/// Only prints the address, where Xamarin.Forms on Android opens it through a view intent.
		/// </summary>
		public void OpenUriAction(Uri uri) => HostEnvironment.Print("[browser] " + uri);

		public void QuitApplication()
		{
			(Forms.Context as Activity)?.Finish();
			Looper.MainLooper.Quit();
		}

		/// <summary>Estimates what the Android widget would measure: text by length and font size, others by their usual size.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var text = view.GetType().GetProperty("Text")?.GetValue(view) as string;
			if (string.IsNullOrEmpty(text)) text = view.GetType().GetProperty("Placeholder")?.GetValue(view) as string;
			var fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) is double f && f > 0 ? f : 14;
			Size size;
			switch (view)
			{
				case Switch _: size = new Size(51, 31); break;
				case ActivityIndicator _: size = new Size(40, 40); break;
				case ProgressBar _: size = new Size(100, 4); break;
				case Slider _: size = new Size(100, 32); break;
				default:
					if (text == null && !(view is InputView) && !(view is Button)) { size = new Size(40, 40); break; }
					var lineWidth = (text ?? "").Length * fontSize * 0.55;
					var pad = view is Button ? 32 : view is InputView ? 16 : 0;
					var width = lineWidth + pad;
					var lines = 1.0;
					if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > pad)
					{
						// For example, an 11-character label at font size 14 has a lineWidth of
						// 84.7. With a width constraint of 50, it wraps to 2 lines and measures 50
						// wide and 33.6 high.
						lines = Math.Ceiling(lineWidth / (widthConstraint - pad));
						width = widthConstraint;
					}
					var height = lines * fontSize * 1.2 + (view is Button || view is InputView ? 24 : 0);
					size = new Size(width, Math.Max(height, view is Button ? 48 : 0));
					break;
			}
			return new SizeRequest(size, size);
		}
	}

	/// <summary>Animation ticker driven by the main looper at about 60 frames a second.</summary>
	sealed class LooperTicker : Ticker
	{
		bool _enabled;

		protected override void EnableTimer()
		{
			if (_enabled) return;
			_enabled = true;
			Looper.MainLooper.PostDelayed(Tick, TimeSpan.FromMilliseconds(16));
		}

		protected override void DisableTimer() => _enabled = false;

		void Tick()
		{
			if (!_enabled) return;
			SendSignals(-1);
			if (_enabled) Looper.MainLooper.PostDelayed(Tick, TimeSpan.FromMilliseconds(16));
		}
	}

	sealed class AndroidDeviceInfo : DeviceInfo
	{
		public AndroidDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
		/// <summary>
		/// A fixed 1080 by 2340 pixel screen at scale 3, where Xamarin.Forms reads the real display
		/// metrics.
		/// </summary>
		public override Size PixelScreenSize => new Size(1080, 2340);
		public override Size ScaledScreenSize => new Size(360, 780);
		public override double ScalingFactor => 3;
	}

	sealed class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
			return new ResourceDictionary
			{
				[Device.Styles.TitleStyleKey] = LabelStyle(24),
				[Device.Styles.SubtitleStyleKey] = LabelStyle(16),
				[Device.Styles.BodyStyleKey] = LabelStyle(14),
				[Device.Styles.CaptionStyleKey] = LabelStyle(12),
				[Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
				[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
			};
		}
	}

	/// <summary>Application.Properties, kept as JSON in the app's files folder.</summary>
	sealed class PropertiesDeserializer : IDeserializer
	{
		static string FilePath => Path.Combine(HostEnvironment.AppDir, "files", "PropertyStore.forms");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> result = new Dictionary<string, object>();
			if (File.Exists(FilePath))
			{
				try
				{
					var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
					foreach (var kv in stored)
					{
						var type = Type.GetType(kv.Value[0]);
						if (type != null) result[kv.Key] = JsonSerializer.Deserialize(kv.Value[1], type);
					}
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("Could not read " + FilePath + ": " + ex.Message);
				}
			}
			return Task.FromResult(result);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			// Saves each non-null value as its assembly-qualified type name plus JSON, where
			// Xamarin.Forms writes the dictionary with DataContractSerializer. On load, entries
			// whose type no longer resolves are dropped.
			var stored = properties.Where(kv => kv.Value != null).ToDictionary(
				kv => kv.Key,
				kv => new[] { kv.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(kv.Value, kv.Value.GetType()) });
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
			return Task.CompletedTask;
		}
	}

	sealed class IsolatedStorage : IIsolatedStorageFile
	{
		readonly string _root;

		public IsolatedStorage(string root) { _root = root; Directory.CreateDirectory(root); }

		string Full(string path) => Path.Combine(_root, path.TrimStart('/'));

		public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
	}
}
