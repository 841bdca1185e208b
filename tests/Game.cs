using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

// Runs the built start (example/) as a player would: one process a player, commands on its
// standard input, and what it prints collected line by line.
sealed class Game : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new();

    public Game(string relayDir) {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["RELAY_DIR"] = relayDir;
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); Monitor.PulseAll(lines); } };
        process.BeginOutputReadLine();
    }

    public static string NewRelayDir() => Directory.CreateTempSubdirectory().FullName;

    // One player alone, from start to quit.
    public static List<string> Play(params string[] commands) => PlayIn(NewRelayDir(), commands);
    public static List<string> PlayIn(string relayDir, params string[] commands) {
        using var game = new Game(relayDir);
        return game.Finish(commands);
    }

    public void Send(params string[] commands) {
        foreach (var command in commands) process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    // Waits for the first printed line that matches and returns its first group.
    public string Await(string pattern) {
        lock (lines)
            for (int seen = 0; ; ) {
                for (; seen < lines.Count; seen++)
                    if (Regex.Match(lines[seen], pattern) is { Success: true } m) return m.Groups[1].Value;
                if (!Monitor.Wait(lines, 30000)) throw new TimeoutException(pattern);
            }
    }

    // Sends the last commands, ends the input and returns all that the game printed.
    public List<string> Finish(params string[] commands) {
        Send(commands);
        process.StandardInput.Close();
        process.WaitForExit();
        return lines;
    }

    public void Dispose() { if (!process.HasExited) process.Kill(); }

    // The line of each `status` for one player (or the ui line), in order, as name=value pairs.
    public static List<Dictionary<string, string>> Status(List<string> output, string who = "player 0 ") =>
        output.Where(l => l.StartsWith(who)).Select(l => Regex.Matches(l, @"(\w+)=(\([^)]*\)|\S*)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value)).ToList();

    public static float[] Vector(string text) => text.Trim('(', ')').Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
}
