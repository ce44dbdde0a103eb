using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Game.Tests
{
    // Runs the built host program (host/, built beforehand) as a child process on a data folder
    // with KEY=VALUE prefs, writes its commands and reads its screen up to each answer's marker.
    public class HostProcess : IDisposable
    {
        private readonly Process process;
        private readonly List<string> log = new List<string>();

        // The marker that ended the last command's answer: "> ok" or "> quit".
        public string lastAnswer { get; private set; }

        // The folder of the built host, with the Resources it loads.
        public static readonly string folder;

        static HostProcess()
        {
            // This assembly is in tests/Game.Tests/bin/<configuration>/<framework>/.
            var here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            folder = Path.GetFullPath(Path.Combine(here.FullName, "../../../../../host/bin", here.Parent.Name, here.Name));
        }

        public HostProcess(string dataFolder, params string[] prefs)
        {
            string dll = Path.Combine(folder, "Host.dll");
            if (!File.Exists(dll))
                throw new FileNotFoundException("Build the host first: dotnet build host", dll);
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(dataFolder);
            foreach (string pref in prefs) start.ArgumentList.Add(pref);
            process = Process.Start(start);
            // The debug output is kept to tell what went wrong.
            process.ErrorDataReceived += (sender, e) => { lock (log) { if (e.Data != null) log.Add(e.Data); } };
            process.BeginErrorReadLine();
        }

        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests", "host-" + Guid.NewGuid().ToString("N"));
        }

        // Runs a command and returns its output, without the marker; an error answer fails the test.
        public string Run(string command)
        {
            process.StandardInput.WriteLine(command);
            var output = new StringBuilder();
            while (true)
            {
                var read = process.StandardOutput.ReadLineAsync();
                Assert.True(read.Wait(TimeSpan.FromSeconds(60)), "no answer to " + command + Log());
                string line = read.Result;
                Assert.True(line != null, "the host ended during " + command + Log());
                if (line.StartsWith("> "))
                {
                    Assert.True(line == "> ok" || line == "> quit", command + ": " + line + "\n" + output + Log());
                    lastAnswer = line;
                    return output.ToString();
                }
                output.AppendLine(line);
            }
        }

        // Shows the screen until it holds what is looked for.
        public string ShowUntil(Func<string, bool> condition, double seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                string screen = Run("show");
                if (condition(screen))
                    return screen;
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out; the screen was:\n" + screen + Log());
                Run("wait 0.5");
            }
        }

        // Whether the host process ends within ten seconds.
        public bool Exits()
        {
            return process.WaitForExit(10000);
        }

        // The debug output so far (stderr).
        public string DebugLog()
        {
            lock (log)
            {
                return string.Join("\n", log);
            }
        }

        private string Log()
        {
            lock (log)
            {
                return "\nlast debug output:\n" + string.Join("\n", log.GetRange(Math.Max(0, log.Count - 30), Math.Min(30, log.Count)));
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000))
                    process.Kill(true);
            }
            process.WaitForExit();
        }
    }
}
