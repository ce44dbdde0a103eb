using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    // Runs the server stand-in (stubs/Server, built beforehand) for the test run on a temporary
    // state file, waits for its ready line and stops it at the end.
    public class ServerFixture : IDisposable
    {
        private readonly Process process;
        private readonly string stateFile = Path.Combine(Path.GetTempPath(), "game-tests", "server-" + Guid.NewGuid().ToString("N") + ".json");

        public ServerFixture()
        {
            // This assembly is in tests/Game.Tests/bin/<configuration>/<framework>/.
            var here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string dll = Path.GetFullPath(Path.Combine(here.FullName, "../../../../../stubs/Server/bin", here.Parent.Name, here.Name, "Server.dll"));
            if (!File.Exists(dll))
                throw new FileNotFoundException("Build the server first: dotnet build stubs/Server", dll);
            Directory.CreateDirectory(Path.GetDirectoryName(stateFile));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--state");
            start.ArgumentList.Add(stateFile);
            process = Process.Start(start);
            var ready = process.StandardOutput.ReadLineAsync();
            if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result == null || !ready.Result.Contains("listening"))
            {
                Dispose();
                throw new InvalidOperationException("The server stand-in did not start (is the port in use?)");
            }
        }

        // The stored state as the server last saved it (read again while it is being written).
        public JsonNode State()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return JsonNode.Parse(File.ReadAllText(stateFile));
                }
                catch (Exception) when (i < 20)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit();
            File.Delete(stateFile);
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> {}
}
