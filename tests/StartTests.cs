/*
 * Boots the whole program through GameRun against the shared BundleServer and checks the startup
 * path: the first bundle download reaching the title scene, dependencies fetched once across
 * reboots, the error dialog on a stopped server or a missing bundle with its retry or reboot, and
 * the delete scene wiping the stored bundles. Each test waits on log lines, stored files or scene
 * states through run.WaitFor rather than on fixed delays. BundleServer.Instance is one object for
 * all tests, so a test that stops it or adds to Missing restores it before the download has to
 * pass.
 */
using System.IO;
using System.Linq;
using Milarel.Scene.ApplicationInitializeScene;
using Milarel.Scene.UnhandledErrorDialogScene;
using Milarel.UI.Common;
using Milarel.UI.Common.Dialog;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The start: the boot, the first download and its errors, the delete scene.</summary>
public class StartTests
{
    /// <summary>
    /// Where a downloaded bundle lands: an Assetbundles folder under the run's data path, e.g.
    /// Stored(run, "WebGL") is DataPath/Assetbundles/WebGL.
    /// </summary>
    private static string Stored(GameRun run, string bundle) => Path.Combine(run.DataPath, "Assetbundles", bundle);

    /// <summary>
    /// Counts output lines naming the title scene, so each boot or reboot that reaches the title
    /// adds one; the reboot test waits for 2 and then 3.
    /// </summary>
    private static int Titles(GameRun run) => run.Output.Split('\n').Count(l => l.Contains("[scene] TitleScene"));

    /// <summary>The error dialog is open and its scene waits for the button.</summary>
    private static bool ErrorDialogWaits() => Object.FindObjectOfType<UnhandledErrorDialogScene>()?.CurrentStateName == "Idle";

    [Fact]
    public void BootDownloadsTheInitialBundlesAndHandsThemToTheLoader()
    {
        using (var run = new GameRun())
        {
            // Waits for the title first, since the facilitator's UI parts and the loader are
            // checked only once the boot has run through.
            Assert.True(run.WaitFor(() => run.Logged("[scene] TitleScene")));
            var facilitator = run.Host.Facilitator;
            Assert.NotNull(facilitator.UICanvas);
            Assert.NotNull(facilitator.UIEvenetSystem);
            Assert.NotNull(facilitator.FadeModule);
            Assert.NotNull(Object.FindObjectOfType<LoadingUI>());
            Assert.Contains("[AssetBundleDownloadScene.DownloadState]", run.Output);
            // The platform bundle, the version list and the local master data make the initial
            // set, and each must exist as a stored file.
            foreach (var bundle in new[] { "WebGL", "assetbundleversions", "localmasterdata" }) Assert.True(File.Exists(Stored(run, bundle)));
            var loader = facilitator.GetAssetBundleFileLoader();
            // The loader reads dependencies from the downloaded data: localmasterdata depends only
            // on commonassets, which the first boot does not fetch.
            Assert.Equal(new[] { "commonassets" }, loader.GetAllDependencies("localmasterdata"));
            Assert.Equal("9c4e2b71", loader.AssetBundleVersions.GetAssetbundlehash("localmasterdata"));
        }
    }

    [Fact]
    public void AfterARebootDependenciesAreDownloadedOnceAndThenKeptFromStorage()
    {
        using (var run = new GameRun())
        {
            Assert.True(run.WaitFor(() => run.Logged("[scene] TitleScene")));
            // The first boot asks the server for no commonassets; the dependency is only fetched
            // after a reboot.
            Assert.DoesNotContain("commonassets", BundleServer.Instance.Asked());

            run.Host.Facilitator.ReBoot();
            Assert.True(run.WaitFor(() => File.Exists(Stored(run, "commonassets"))));
            // Exactly one request for commonassets after the first reboot.
            Assert.Single(BundleServer.Instance.Asked(), b => b == "commonassets");
            Assert.True(run.WaitFor(() => Titles(run) == 2));

            run.Host.Facilitator.ReBoot();
            Assert.True(run.WaitFor(() => Titles(run) == 3));
            // The second reboot finds commonassets in storage and asks for it no more, while
            // localmasterdata is asked once per boot, three times in all.
            Assert.Single(BundleServer.Instance.Asked(), b => b == "commonassets");
            Assert.Equal(3, BundleServer.Instance.Asked().Count(b => b == "localmasterdata"));
        }
    }

    [Fact]
    public void AStoppedServerOpensTheErrorDialogAndItsButtonRetriesTheDownload()
    {
        BundleServer.Instance.Stop();
        using (var run = new GameRun())
        {
            BundleServer.Instance.Stop();
            Assert.True(run.WaitFor(ErrorDialogWaits));
            Assert.True(Object.FindObjectOfType<MessageDialogUI>().IsOpened);
            // Nothing is stored while the server is down.
            Assert.False(File.Exists(Stored(run, "WebGL")));

            // The server comes back before the tap, so the retry the button starts can succeed and
            // reach the title.
            BundleServer.Instance.Start();
            run.Host.Execute("tap okButton");
            Assert.True(run.WaitFor(() => run.Logged("[scene] TitleScene")));
            Assert.True(File.Exists(Stored(run, "localmasterdata")));
        }
    }

    [Fact]
    public void AnExceptionInAStateShowsItsMessageAndTheTapRebootsToTheInitialScene()
    {
        using (var run = new GameRun())
        {
            // Marks the version list as missing on the server, so its download fails with 404 and
            // the state throws.
            BundleServer.Instance.Missing.Add("assetbundleversions");
            Assert.True(run.WaitFor(ErrorDialogWaits));
            var message = Object.FindObjectOfType<MessageDialogUI>().GetComponentsInChildren<Text>().Select(t => t.text).ToList();
            // The dialog text carries error code 1 together with the download status 404.
            Assert.Contains(message, m => m.Contains("ErrorCode : 1") && m.Contains("ダウンロードエラー Code:404"));

            BundleServer.Instance.Missing.Clear();
            run.Host.Execute("tap okButton");
            // The tap first closes the fade and removes the error dialog scene before the initial
            // scene runs again.
            Assert.True(run.WaitFor(() => run.Host.Facilitator.FadeModule.IsClosed && Object.FindObjectOfType<UnhandledErrorDialogScene>() == null));
            Assert.True(run.WaitFor(() => run.Logged("[scene] TitleScene")));
            // Two initialize-scene lines: the first boot and the reboot after the tap.
            Assert.Equal(2, run.Output.Split('\n').Count(l => l.Contains("[scene] ApplicationInitializeScene")));
        }
    }

    [Fact]
    public void TheDeleteSceneDeletesTheStoredBundlesAndReboots()
    {
        string dataPath;
        // A first run downloads the bundles into a data path that the second run reuses.
        using (var first = new GameRun())
        {
            Assert.True(first.WaitFor(() => first.Logged("[scene] TitleScene")));
            dataPath = first.DataPath;
        }
        // The second run starts directly at the delete scene on the same data.
        using (var run = new GameRun(dataPath, "Scene/AssetBundleDeleteScene"))
        {
            Assert.True(run.WaitFor(() => run.Logged("[AssetBundleDeleteScene.DeleteState]")));
            Assert.False(Directory.Exists(Path.Combine(dataPath, "Assetbundles")));
            // The delete also clears the PlayerPrefs record of downloaded bundles, so
            // localmasterdata is no longer listed.
            Assert.DoesNotContain("localmasterdata", PlayerPrefs.GetString("Milarel.Scene.AssetBundleDownloadScene.Object.DownloadedAssetBundle"));
            // Two delete-scene lines: after deleting, the run reboots into the delete scene again,
            // as it is this run's initial scene.
            Assert.True(run.WaitFor(() => run.Output.Split('\n').Count(l => l.Contains("[scene] AssetBundleDeleteScene")) == 2));
        }
    }
}
