/*
 * Starts the licence server script with port 0 and collects its stdout lines in a list under a
 * lock. The constructor waits for the first line, reads the port after its last colon, and then
 * clears the list so only request lines remain. Tests share one instance per class through
 * IClassFixture. The assembly attribute stops tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the licence-server stand-in (stubs/licence_server.py) on a free port of 127.0.0.1 and
/// keeps the requests it prints.
/// </summary>
public sealed class LicenceServer : IDisposable
{
    /// <summary>
    /// This walks up from the test output folder to the first folder holding stubs.
    /// </summary>
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    readonly Process server;
    readonly List<string> lines = new List<string>();
    public readonly int Port;

    public LicenceServer()
    {
        server = Run("python3", "\"" + Path.Combine(Root, "stubs", "licence_server.py") + "\" 0");
        // Output events come on another thread, so every access to lines takes the lock.
        server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        server.BeginOutputReadLine();
        string listening = Await(1)[0];
        Port = int.Parse(listening.Substring(listening.LastIndexOf(':') + 1));
        Clear();
    }

    public string Url { get { return "http://127.0.0.1:" + Port + "/CEPService.php"; } }

    public string[] Requests { get { lock (lines) return lines.ToArray(); } }

    /// <summary>The requests printed, once there are at least count of them.</summary>
    public string[] Await(int count)
    {
        // This waits at most 100 times 100 ms, about ten seconds, then returns whatever arrived.
        for (int i = 0; i < 100 && Requests.Length < count; i++) Thread.Sleep(100);
        return Requests;
    }

    public void Clear() { lock (lines) lines.Clear(); }

    public void Dispose() { server.Kill(); }

    public static Process Run(string file, string arguments, string directory = null)
    {
        var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        if (directory != null) info.WorkingDirectory = directory;
        return Process.Start(info);
    }

    static string FindRoot(string dir)
    {
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}
