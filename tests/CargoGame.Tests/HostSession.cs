using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CargoGame.Tests
{
    /// <summary>
    /// The example host run as a player runs it: one process with its own data folder, fed one
    /// command at a time; each answer is the log and the screen that the command printed.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly Process _process;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private readonly StringBuilder _transcript = new StringBuilder();

        public string DataPath { get; }
        public string Screen { get; private set; }
        public string Transcript => _transcript.ToString();

        public HostSession(string dataPath = null, IDictionary<string, string> settings = null)
        {
            DataPath = dataPath ?? Directory.CreateTempSubdirectory("cargo-game-").FullName;
            var host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = DataPath;
            start.Environment["UNITY_RANDOM_SEED"] = "7";
            foreach (var setting in settings ?? new Dictionary<string, string>()) start.Environment[setting.Key] = setting.Value;

            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) _lines.CompleteAdding();
                else _lines.Add(e.Data);
            };
            _process.BeginOutputReadLine();
            Screen = Read();
        }

        /// <summary>Sends one command and returns what it printed, up to the end of the screen.</summary>
        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
            return Screen = Read();
        }

        /// <summary>Waits in short steps until the screen shows the text, and no loader covers it.</summary>
        public string WaitFor(string text, float seconds = 30)
        {
            var output = new StringBuilder();
            for (var waited = 0f; waited < seconds; waited += 0.5f)
            {
                output.Append(Do("wait 0.5"));
                if (Screen.Contains(text) && !Screen.Contains(" Loader [")) return output.ToString();
            }

            var transcript = Transcript;
            throw new Xunit.Sdk.XunitException("never shown: " + text + "\n" + transcript.Substring(Math.Max(0, transcript.Length - 3000)));
        }

        /// <summary>
        /// Plays the level on screen to its end: before each truck reaches the switch, the switch
        /// is flipped when it points at a station of another colour, or, while fewer packages than
        /// asked have gone wrong (lives lost), at one of the same colour.
        /// </summary>
        public string PlayLevel(int wrong = 0)
        {
            var output = new StringBuilder();
            for (var waited = 0; waited < 400 && !Screen.Contains("page: GAME_"); waited++)
            {
                var truck = Line("truck ", " on Road") ?? Line("truck ", " on Entry");
                var switchLine = Line("switch Switch:");
                if (truck != null && Line("truck ", " on Switch") == null && switchLine != null)
                {
                    var station = switchLine.Split(' ').Last().Replace("Road", "Station");
                    var right = Line("station " + station + ":").Split(' ').Last() == truck.Split(' ')[1];
                    var health = int.Parse(Line("level:").Split('|')[1].Trim().Split(' ')[1]);
                    if (right == 3 - health < wrong) output.Append(Do("tap Switch"));
                }

                output.Append(Do("wait 0.25"));
            }

            return output.ToString();
        }

        public int Coins => int.Parse(Line("coins: ").Split(' ')[1]);

        /// <summary>The first line of the screen that starts with the text (and ends with the end).</summary>
        public string Line(string start, string end = "")
        {
            return Screen.Split('\n').Select(line => line.TrimEnd('\r'))
                .FirstOrDefault(line => line.StartsWith(start) && line.EndsWith(end));
        }

        private string Read()
        {
            var output = new StringBuilder();
            while (_lines.TryTake(out var line, TimeSpan.FromSeconds(60)))
            {
                output.AppendLine(line);
                if (line.StartsWith("audio:")) break;
            }

            _transcript.Append(output);
            return output.ToString();
        }

        /// <summary>Closes the game and returns what it printed last.</summary>
        public string Quit()
        {
            _process.StandardInput.Close();
            var output = new StringBuilder();
            while (_lines.TryTake(out var line, TimeSpan.FromSeconds(60))) output.AppendLine(line);
            _process.WaitForExit(60000);
            _transcript.Append(output);
            return output.ToString();
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill(true);
            _process.Dispose();
        }
    }
}
