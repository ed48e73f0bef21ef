/*
 * Test harness pieces shared by the game tests. BundleServer is an HTTP server on loopback that
 * serves bundle files from a folder and logs each request. GameRun is a per-test wrapper that
 * resets the shared static state, captures console output and starts a Host. BundleServer is one
 * static instance built on first use, and its constructor publishes both server addresses through
 * environment variables, so it has to be touched before those are read. GameRun ensures this by
 * calling Start first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Milarel.LocalMasterData;
using RenmeTra.ResourceLoader.Resource;
using UnityEngine;

/// <summary>
/// The asset bundle server for the tests: the stand-in's bundle files served on loopback, with
/// bundles that can be taken away, a server that can be stopped, and a log of what was asked.
/// </summary>
public sealed class BundleServer
{
    public static readonly BundleServer Instance = new BundleServer();
    public readonly HashSet<string> Missing = new HashSet<string>();
    public readonly List<string> Requests = new List<string>();
    private readonly int port;
    private readonly string folder;
    private HttpListener listener;

    private BundleServer()
    {
        // Binding to port 0 lets the system pick a free port, which is read back and released for
        // the HttpListener to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("ASSETBUNDLE_HOST", "127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("APPLICATION_SERVER_HOST", "127.0.0.1:" + AppServer.FreePort());
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
        folder = Path.Combine(root, "stubs", "assetbundle-server", "assetbundle");
        Start();
    }

    public void Start()
    {
        // Start does nothing while a listener exists, so every test can call it again.
        if (listener != null) return;
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // The thread gets this listener rather than the field, so after a Stop and a new Start the
        // old thread ends with its own closed listener.
        var serving = listener;
        new Thread(() => Serve(serving)) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        // Closing makes the pending GetContext throw, which ends the serving thread.
        listener?.Close();
        listener = null;
    }

    private void Serve(HttpListener serving)
    {
        while (serving.IsListening)
        {
            HttpListenerContext context;
            try { context = serving.GetContext(); }
            catch (Exception) { return; }
            // Only the last path segment names the file, so /assetbundle/commonassets serves
            // commonassets.
            var name = context.Request.Url.AbsolutePath.Split('/').Last();
            // The log is locked because tests read it from their own thread through Asked and
            // GameRun clears it.
            lock (Requests) Requests.Add(name);
            var file = Path.Combine(folder, name);
            // Names put in Missing get a 404 even when the file exists.
            if (Missing.Contains(name) || !File.Exists(file)) context.Response.StatusCode = 404;
            else
            {
                var bytes = File.ReadAllBytes(file);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }

    public string[] Asked()
    {
        // Returns a copy made under the lock, so callers do not see requests added later.
        lock (Requests) return Requests.ToArray();
    }
}

/// <summary>One start of the program: a fresh engine and game state over a save folder, its output kept.</summary>
public sealed class GameRun : IDisposable
{
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public GameRun(string dataPath = null, string initialScene = null)
    {
        BundleServer.Instance.Start();
        // Each run restarts a stopped server, forgets removed bundles and the request log, and
        // empties the static bundle and master data caches left by the previous run.
        BundleServer.Instance.Missing.Clear();
        lock (BundleServer.Instance.Requests) BundleServer.Instance.Requests.Clear();
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N"));
        // This is set before Host is created, so the game reads and writes its saves in this
        // folder.
        Application.persistentDataPath = DataPath;
        AssetBundleResources.Dispose();
        MasterDataLoader.Dispose();
        // Console output goes to this run's buffer until Dispose restores the previous writer.
        Console.SetOut(output);
        Host = new Host(initialScene);
    }

    public string DataPath { get; }

    public Host Host { get; }

    public string Output => output.ToString();

    /// <summary>Runs frames until the condition holds, up to the time given.</summary>
    public bool WaitFor(Func<bool> condition, float seconds = 5f, float step = 0.1f)
    {
        // The condition is checked before each step. For example, 5 s in 0.1 s steps gives about
        // 50 waits, with one last check after the final wait.
        for (float waited = 0; waited < seconds; waited += step)
        {
            if (condition()) return true;
            Host.Wait(step);
        }
        return condition();
    }

    public bool Logged(string text) => Output.Contains(text);

    public void Dispose() => Console.SetOut(console);
}
