using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

// The app runs in its own process per test with fixed waits, so app tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CYMENIA.Tests.App
{
    /// <summary>
    /// Runs the app the way `dotnet run --project stubs/AndroidHost` does: one process per run,
    /// commands typed on stdin, the text screens read from stdout. The app folder is kept between
    /// runs (a restart) and removed on Dispose.
    /// </summary>
    public sealed class HostApp : IDisposable
    {
        public HostApp()
        {
            AppDir = Path.Combine(Path.GetTempPath(), "cymenia-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppDir);
        }

        public string AppDir { get; }

        /// <summary>Extra environment for the app process (e.g. CYMENIA_CLOUD_URL).</summary>
        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public string Errors { get; private set; }

        /// <summary>
        /// Starts the app, types the commands and returns the screens, one per command, the first
        /// being the screen at start.
        /// </summary>
        public List<string> Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{HostDll()}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["CYMENIA_APP_DIR"] = AppDir;
            foreach (var pair in Environment)
            {
                start.Environment[pair.Key] = pair.Value;
            }
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(string.Join("\n", commands.Concat(new[] { "quit" })) + "\n");
                process.StandardInput.Close();
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the app did not finish: " + output.Result);
                }
                Errors = error.Result;
                return output.Result.Split("\n> ").ToList();
            }
        }

        /// <summary>The number N of the element shown as `[N] ELEMENT` on the screen, e.g. `button "Save"`.</summary>
        public static int Number(string screen, string element)
        {
            var match = System.Text.RegularExpressions.Regex.Match(screen, @"\[(\d+)\] " + System.Text.RegularExpressions.Regex.Escape(element));
            return match.Success ? int.Parse(match.Groups[1].Value) : throw new InvalidOperationException(element + " is not on the screen:\n" + screen);
        }

        private static string HostDll()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "AndroidHost", "AndroidHost.csproj")))
            {
                dir = dir.Parent;
            }
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            return Path.Combine(dir.FullName, "stubs", "AndroidHost", "bin", configuration, "net10.0", "AndroidHost.dll");
        }

        public void Dispose()
        {
            if (Directory.Exists(AppDir))
            {
                Directory.Delete(AppDir, true);
            }
        }
    }
}
