// Stand-in for the Android host: starts the app as the launcher would and runs the text screen on stdin/stdout (`dotnet run --project stubs/AndroidHost`).
using System;
using System.Linq;

namespace AndroidHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Contains("--help") || args.Contains("-h"))
			{
				Console.WriteLine("AndroidHost: runs the app and shows it as a text screen; reads commands from stdin.\n" + HostSession.Help);
				return 0;
			}
			var session = CreateSession();

			session.Start();
			Console.WriteLine(session.Screen);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var command = line.Trim();
				if (command == "quit") break;
				if (Console.IsInputRedirected && command.Length > 0) Console.WriteLine("> " + command);
				if (command == "help") { Console.WriteLine(HostSession.Help); continue; }
				Console.WriteLine(session.Execute(command));
				if (Android.OS.Looper.MainLooper.IsQuitting) break;
			}
			session.Stop();
			return 0;
		}

		/// <summary>
		/// The app's session, started as Android starts it (the tests use this too), with the simulated
		/// Bluetooth peripherals in range.
		/// </summary>
		public static HostSession CreateSession()
		{
			Android.Bluetooth.Simulation.RegisterDefaultDevices();
			return new HostSession(
				() => new CYMENIA.Android.MainApp(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer),
				() => new CYMENIA.Android.MainActivity());
		}
	}
}
