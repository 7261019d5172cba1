using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Prirotia.Tests
{
    /// <summary>
    /// The built engine program, started as a process: commands go to its standard input, and
    /// its output lines are read as they come.
    /// </summary>
    public sealed class EngineProcess : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public EngineProcess()
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "PrirotiaChessConsole.dll");
            info.WorkingDirectory = AppContext.BaseDirectory;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    lines.Add(e.Data);
                }
            };
            process.BeginOutputReadLine();
        }

        public void Send(params string[] commands)
        {
            foreach (string command in commands)
            {
                process.StandardInput.WriteLine(command);
            }
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Reads lines until one matches and returns it; throws with the lines read when none
        /// does in time.
        /// </summary>
        public string WaitFor(Func<string, bool> match, int seconds = 60)
        {
            return ReadUntil(match, seconds)[^1];
        }

        /// <summary>
        /// Returns every line read up to and including the first that matches.
        /// </summary>
        public List<string> ReadUntil(Func<string, bool> match, int seconds = 60)
        {
            List<string> read = new List<string>();
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string line;
            while (lines.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                read.Add(line);
                if (match(line))
                {
                    return read;
                }
            }
            throw new TimeoutException("no matching line; read:\n" + string.Join("\n", read));
        }

        public bool Quit(int seconds = 10)
        {
            Send("quit");
            return process.WaitForExit(seconds * 1000);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.Dispose();
        }
    }
}
