/*
 * Runs the CloudServer stub as a child dotnet process for tests that need a live HTTP endpoint.
 * The constructor finds the stub's build output, building it first if it is absent, and takes a
 * free loopback port. It then starts the server with a new temp data folder passed through
 * CLOUDSERVER_DATA and blocks until the server answers. Dispose kills the process tree and then
 * deletes that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace CYMENIA.Tests.Cloud
{
    /// <summary>
    /// stubs/CloudServer on a free 127.0.0.1 port with its own data folder; Dispose stops it and
    /// removes the folder.
    /// </summary>
    public sealed class CloudServerProcess : IDisposable
    {
        /// <summary>
        /// Every instance shares this lock, so two fixtures starting at the same moment never run
        /// dotnet build on the project together.
        /// </summary>
        private static readonly object BuildLock = new object();
        private readonly Process _process;

        public CloudServerProcess()
        {
            var dll = ServerDll();
            DataFolder = Path.Combine(Path.GetTempPath(), "cymenia-cloud-" + Guid.NewGuid().ToString("N"));
            // Binding port 0 lets the OS pick a free port. The listener stops again at once so the
            // server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;

            var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["CLOUDSERVER_DATA"] = DataFolder;
            _process = Process.Start(start);
            // Both streams are redirected and read asynchronously by handlers that drop each line,
            // so the server's console output never fills the pipe and stalls it.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            WaitUntilListening();
        }

        /// <summary>
        /// Root address, e.g. http://127.0.0.1:40123 (the server takes paths with or without /api).
        /// </summary>
        public string Url { get; }

        public string DataFolder { get; }

        private void WaitUntilListening()
        {
            using (var client = new HttpClient())
            {
                // 200 tries with 100 ms pauses give the server about 20 s, plus request time,
                // before the TimeoutException below.
                for (var i = 0; i < 200; i++)
                {
                    // The blocking .Result wraps a refused connection in an AggregateException.
                    // The empty catch swallows it while the server is still starting.
                    try
                    {
                        // Unauthenticated: 401 means the server answers.
                        var status = client.GetAsync(Url + "/users/me").Result.StatusCode;
                        // Any status other than 401 keeps the loop polling.
                        if (status == HttpStatusCode.Unauthorized)
                        {
                            return;
                        }
                    }
                    catch (AggregateException)
                    {
                    }
                    // This is checked after every try that does not succeed, so a crashed server
                    // fails at once with its exit code instead of after the whole wait.
                    if (_process.HasExited)
                    {
                        throw new InvalidOperationException("CloudServer exited with " + _process.ExitCode);
                    }
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("CloudServer did not start at " + Url);
        }

        /// <summary>
        /// The server's build output, built first when it is missing.
        /// </summary>
        private static string ServerDll()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it finds a folder holding
            // stubs/CloudServer/CloudServer.csproj. Passing the file system root leaves dir null.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "CloudServer", "CloudServer.csproj")))
            {
                dir = dir.Parent;
            }
            if (dir == null)
            {
                throw new FileNotFoundException("stubs/CloudServer not found above " + AppContext.BaseDirectory);
            }

            var project = Path.Combine(dir.FullName, "stubs", "CloudServer");
            // The path is fixed to the Debug build output, which is where a plain dotnet build
            // writes.
            var dll = Path.Combine(project, "bin", "Debug", "net10.0", "CloudServer.dll");
            lock (BuildLock)
            {
                // An existing DLL is used as it is; only a missing one starts a build.
                if (!File.Exists(dll))
                {
                    using (var build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{Path.Combine(project, "CloudServer.csproj")}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                    {
                        // Standard output is read to the end before WaitForExit, so a full pipe
                        // cannot block the build.
                        build.StandardOutput.ReadToEnd();
                        build.WaitForExit();
                    }
                }
            }
            return dll;
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    // Kill(true) ends the whole process tree. The wait of up to 5 s lets it exit
                    // before the handle is disposed.
                    _process.Kill(true);
                    _process.WaitForExit(5000);
                }
            }
            finally
            {
                // This runs even if Kill throws, so the handle is still released and the data
                // folder removed.
                _process.Dispose();
                if (Directory.Exists(DataFolder))
                {
                    Directory.Delete(DataFolder, true);
                }
            }
        }
    }
}
