using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Milarel.Common.Network;
using Milarel.Common.Network.Api;
using Milarel.Network;
using Milarel.Scene.ApplicationInitializeScene;
using Milarel.Scene.UnhandledErrorDialogScene;
using Milarel.UI.Common.Dialog;
using Newtonsoft.Json.Linq;
using RenmeTra.Network.Api;
using RenmeTra.SceneFsm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>A call of the tests' own; To, when set, sends it to a test's server instead of the game's.</summary>
public class CallApi : MilarelApi<MilarelApiRequestParameter, MilarelApiResponse>, IJsonRpc2
{
    public string To;

    public int Id { get; set; }

    public string Method => "test.call";

    public override string Url => To ?? base.Url;
}

/// <summary>
/// The application server stand-in, stubs/app-server/server.py, on the host the game reads (set
/// with the asset bundle host, before any test starts the game), with what it prints.
/// </summary>
public sealed class AppServer : IDisposable
{
    private readonly List<string> lines = new List<string>();
    private readonly Process process;

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public AppServer()
    {
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
        // The tests' bundle server sets both hosts before the game reads them.
        BundleServer.Instance.Start();
        var start = new ProcessStartInfo("python3", Path.Combine(root, "stubs", "app-server", "server.py") + " " + NetworkConstants.ApplicationServerHost.Split(':')[1])
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        for (int i = 0; i < 100 && Lines("serving").Length == 0; i++) Thread.Sleep(50);
    }

    /// <summary>What follows the given start, on each printed line that has it.</summary>
    public string[] Lines(string start)
    {
        lock (lines) return lines.Where(l => l.StartsWith(start)).Select(l => l.Substring(start.Length)).ToArray();
    }

    public void Dispose()
    {
        process.Kill();
        process.Dispose();
    }
}

/// <summary>The JSON-RPC client from a scene's ApiRequest to the application server and back.</summary>
public class ApiTests : IClassFixture<AppServer>
{
    private readonly AppServer server;

    public ApiTests(AppServer server)
    {
        this.server = server;
    }

    /// <summary>
    /// Once the game has booted, a scene of the game started as the facilitator starts an
    /// independent one, held in the given state.
    /// </summary>
    private static ApplicationInitializeScene Scene(GameRun run, string state)
    {
        Assert.True(run.WaitFor(() => run.Host.Facilitator.CurrentMainScene?.CurrentStateName == "Idle"));
        var scene = new GameObject("ApplicationInitializeScene").AddComponent<ApplicationInitializeScene>();
        // Its own states send "Next", which leads nowhere here, so the scene stays in this state.
        JsonUtility.FromJsonOverwrite("{\"InitialStateInfo\":{\"Name\":\"" + state + "\",\"Action\":\"Milarel.Scene.ApplicationInitializeScene.ApplicationInitializeScene+" + state + "State\"}}", scene);
        scene.InitializeScene(run.Host.Facilitator, null, SceneBase.SceneTypes.Independence);
        scene.BeginFsm();
        return scene;
    }

    /// <summary>Serves the answer given to every post, on a loopback port of its own, until disposed.</summary>
    private static HttpListener Answering(string answer, out string url)
    {
        url = "http://127.0.0.1:" + AppServer.FreePort() + "/api";
        var listener = new HttpListener();
        listener.Prefixes.Add(url.Substring(0, url.Length - 3));
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static string[] DialogTexts<T>() where T : Component =>
        Object.FindObjectOfType<T>().GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

    [Fact]
    public void ACallToTheStandInComesBackToTheSceneWithTheServerTime()
    {
        using (var run = new GameRun())
        {
            var scene = Scene(run, "GetAccountApi");
            var call = new CallApi();
            IApi answered = null;
            MilarelServerDateTime.IsReady = false;
            scene.ApiRequest(call, api => answered = api);
            Assert.True(run.WaitFor(() => answered != null));

            Assert.Same(call, answered);
            Assert.Equal(200, call.Response.ResponseCode);
            Assert.Equal(0, call.Response.error.code);
            Assert.InRange(MilarelServerDateTime.NowUtc.UnixTimestamp, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
            var sent = JObject.Parse(server.Lines("call: ").Last());
            Assert.Equal("test.call", (string)sent["method"]);
            Assert.Equal(call.Request.requestInstanceToken, (string)sent["params"]["requestInstanceToken"]);
        }
    }

    [Fact]
    public void ABatchGoesOutAsOneArrayWithIdsFromOneAndItsCallbackRuns()
    {
        using (var run = new GameRun())
        {
            Scene(run, "GetAccountApi");
            var batch = new MilarelApiBatchRequest();
            var calls = new[] { new CallApi(), new CallApi(), new CallApi() };
            foreach (var call in calls) batch.Add(call);
            var before = server.Lines("call: ").Length;
            IApi answered = null;
            MilarelApiManager.GetInstance().Request(batch, api => answered = api);
            Assert.True(run.WaitFor(() => answered != null));

            Assert.Same(batch, answered);
            Assert.Equal(200, batch.GetResponse().ResponseCode);
            var sent = server.Lines("call: ").Skip(before).ToArray();
            Assert.Single(sent);
            Assert.Equal(new[] { 1, 2, 3 }, JArray.Parse(sent[0]).Select(c => (int)c["id"]));
            var answers = JArray.Parse(server.Lines("answer: ").Last());
            Assert.Equal(new[] { 1, 2, 3 }, answers.Select(a => (int)a["id"]));
            Assert.All(answers, a => Assert.Equal(0, (int)a["error"]["code"]));
            // The manager leaves the batch's answers unparsed.
            Assert.All(calls, c => Assert.Null(c.Response.error));
        }
    }

    [Fact]
    public void TheManagerRefusesTheCallOnItsWaySendsTheNextAfterACancelAndACancelledCallAgain()
    {
        using (var run = new GameRun())
        using (Answering("{\"jsonrpc\":2,\"id\":0,\"error\":{\"code\":0},\"timestamp\":1700000000}", out var url))
        {
            Scene(run, "GetAccountApi");
            var manager = MilarelApiManager.GetInstance();
            var answered = new List<string>();
            CallApi first = new CallApi { To = url }, second = new CallApi(), cancelled = new CallApi();
            manager.Request(first, api => answered.Add("first"));
            manager.Request(first, api => answered.Add("first again"));
            Assert.True(run.Logged("Already Requesting Api"));
            // The first call's answer, still on its way, does not end the second call early.
            manager.CancelAllRequest();
            manager.Request(second, api => answered.Add("second " + second.Response.ResponseCode));
            manager.Request(cancelled, api => answered.Add("cancelled"));
            manager.CancelRequest(cancelled);
            Assert.True(run.WaitFor(() => answered.Count == 1));
            manager.Request(cancelled, api => answered.Add("cancelled again"));
            Assert.True(run.WaitFor(() => answered.Count == 2));
            Assert.Equal(new[] { "second 200", "cancelled again" }, answered);
        }
    }

    [Fact]
    public void APositiveCodeGoesToAHandlingStateAndOtherwiseToTheCallback()
    {
        using (var run = new GameRun())
        using (Answering("{\"jsonrpc\":2,\"id\":0,\"error\":{\"code\":3,\"message\":\"Closed for upkeep\"},\"timestamp\":1700000000}", out var url))
        {
            var handling = Scene(run, "GetAccountApi");
            IApi answered = null;
            handling.ApiRequest(new CallApi { To = url }, api => answered = api);
            Assert.True(run.WaitFor(() => Object.FindObjectOfType<MessageDialogUI>()?.IsOpened == true));
            Assert.Contains("Closed for upkeep", DialogTexts<MessageDialogUI>());
            Assert.InRange(MilarelServerDateTime.NowUtc.UnixTimestamp, 1700000000, 1700000002);
            run.Host.Execute("tap okButton");
            Assert.True(run.WaitFor(() => Object.FindObjectOfType<MessageDialogUI>() == null));
            Assert.Null(answered);

            var plain = Scene(run, "AcceptSessionId");
            plain.ApiRequest(new CallApi { To = url }, api => answered = api);
            Assert.True(run.WaitFor(() => answered != null));
            Assert.Equal(3, ((MilarelApiResponse)answered.GetResponse()).error.code);
            Assert.Null(Object.FindObjectOfType<MessageDialogUI>());
        }
    }

    [Fact]
    public void ANegativeCodeOrAnAnswerWithoutErrorShowsTheUnhandledErrorDialogAndItsRebootClearsTheManager()
    {
        using (var run = new GameRun())
        {
            // The exception leaves the manager busy with its call: the second call goes out only
            // after the dialog's reboot has cleared it.
            foreach (var (answer, message) in new[]
            {
                ("{\"jsonrpc\":2,\"id\":0,\"error\":{\"code\":-32601,\"message\":\"Method not found\"},\"timestamp\":1700000000}", "-32601 test.call \n Method not found"),
                ("{\"jsonrpc\":2,\"id\":0,\"result\":{},\"timestamp\":1700000000}", "Invalid json rpc 2.0 string from server"),
            })
            using (Answering(answer, out var url))
            {
                IApi answered = null;
                Scene(run, "GetAccountApi").ApiRequest(new CallApi { To = url }, api => answered = api);
                Assert.True(run.WaitFor(() => Object.FindObjectOfType<UnhandledErrorDialogScene>()?.CurrentStateName == "Idle"));
                Assert.Contains(DialogTexts<MessageDialogUI>(), t => t.Contains("ApiRequestException: " + message));
                Assert.Null(answered);
                run.Host.Execute("tap okButton");
                Assert.True(run.WaitFor(() => Object.FindObjectOfType<UnhandledErrorDialogScene>() == null));
            }
        }
    }

    [Fact]
    public void CancellingOrFinishingTheSceneDropsTheCallbacksAndAnUnregisteredSceneIsOnlyLogged()
    {
        using (var run = new GameRun())
        {
            var before = server.Lines("answer: ").Length;
            var answered = new List<IApi>();
            var cancelling = Scene(run, "GetAccountApi");
            cancelling.ApiRequest(new CallApi(), answered.Add);
            cancelling.ApiRequest(new CallApi(), answered.Add);
            cancelling.CancelAllApiRequest();
            var finishing = Scene(run, "GetAccountApi");
            finishing.ApiRequest(new CallApi(), answered.Add);
            finishing.FinishScene();
            var unregistered = Scene(run, "GetAccountApi");
            run.Host.Facilitator.ApiRequest(unregistered, new CallApi(), answered.Add);
            Assert.True(run.Logged("is not registed api requester."));

            var last = new CallApi();
            unregistered.ApiRequest(last, answered.Add);
            Assert.True(run.WaitFor(() => answered.Count > 0));
            Assert.Equal(new IApi[] { last }, answered);
            // The first call was on its way when cancelled; the queued ones were never sent.
            Assert.Equal(2, server.Lines("answer: ").Length - before);
        }
    }
}
