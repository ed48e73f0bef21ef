/*
 * Exercises the framework pieces directly, without the game's scenes: the encrypted save file, the
 * scene history, asset bundle URLs, XOR masking, bundle loading and unloading, streamed downloads,
 * timed waits in a scene state and the RSA key parser. Tests that touch storage point
 * Application.persistentDataPath at a new temporary folder. The bundle tests also reset Engine and
 * the static bundle registry, so one test's state does not reach the next. The assembly attribute
 * makes xUnit run the test collections one at a time, since they share this static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Milarel.Common;
using Milarel.Common.Resource;
using Milarel.LocalSaveData;
using Milarel.LocalSaveData.Data;
using RenmeTra.ResourceLoader;
using RenmeTra.ResourceLoader.Resource;
using RenmeTra.ResourceLoader.Storage;
using RenmeTra.SceneFsm;
using RenmeTra.Security;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The framework parts, used without the game's scenes.</summary>
public class FrameworkTests
{
    [Fact]
    public void ScoresAreSavedEncryptedAndReadBack()
    {
        // A unique folder per run keeps save files from earlier runs from being loaded.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N"));
        var score = SaveData.CreateInstance<UserScore>();
        // On an empty score set, FindScore hands back a blank record and, as the next check shows,
        // does not add it to Scores.
        var blank = score.FindScore(7);
        Assert.Equal(0f, blank.BestTimeInTrial);
        Assert.Null(score.Scores);
        blank.BestTimeInTrial = 12.5f;
        blank.ClearedInTrial = true;
        score.UpdateScore(blank);
        // A second update for the same StageId replaces the first: the reloaded set holds a single
        // entry, with 11.
        score.UpdateScore(new UserScore.ScoresData { StageId = 7, BestTimeInTrial = 11f, ClearedInTrial = true });
        score.Save();

        // Single() fails the test unless the save wrote exactly one file into LocalStorage.
        var file = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "LocalStorage")).Single();
        // The field name must not appear in the file text, so the scores are not stored as
        // readable JSON.
        Assert.DoesNotContain("bestTimeInTrial", File.ReadAllText(file));
        // An old copy left by an interrupted save does not stop the next one.
        File.WriteAllText(file + ".old", "left over");
        score.Save();
        // The save removes the .old file it finds instead of failing on it.
        Assert.False(File.Exists(file + ".old"));

        var loaded = SaveData.Load<UserScore>();
        Assert.Single(loaded.Scores);
        Assert.Equal(11f, loaded.FindScore(7).BestTimeInTrial);
        Assert.True(loaded.FindScore(7).ClearedInTrial);
        // Loading with a different password must throw CryptographicException rather than return
        // data.
        Assert.Throws<CryptographicException>(() => SaveData.Load<UserScore>("CRYPT_KEY_PLACEHOLDER", "another password"));

        SaveData.Delete<UserScore>();
        // After Delete, Load returns null instead of throwing.
        Assert.Null(SaveData.Load<UserScore>());
    }

    [Fact]
    public void HistoryDropsTheOldestPastItsCapacityAndPopsTheNewest()
    {
        // With capacity 2, the third push drops Scene/A, the oldest entry.
        var history = new History(2);
        history.Push(typeof(string), "Scene/A");
        history.Push(typeof(string), "Scene/B");
        history.Push(typeof(string), "Scene/C");

        Assert.Equal(2, history.HistoryCount());
        Assert.Equal("Scene/C", history.Pop().ScenePrefabPath);
        Assert.Equal("Scene/B", history.Pop().ScenePrefabPath);
        // An empty history pops null.
        Assert.Null(history.Pop());
    }

    [Fact]
    public void AssetBundleUrlsCarryTheVersionOrTheFallback()
    {
        var url = new MilarelAssetBundleUrl("127.0.0.1:8000", MilarelAssetBundleUrl.IfNotfoundVersionNumberTypes.Fixed);
        // With the Fixed fallback, a version of -1 takes the number given here, 1, while an
        // explicit version such as 42 goes into the query unchanged.
        url.AcceptFixedVersionNumber(1);
        Assert.Equal("http://127.0.0.1:8000/assetbundle/WebGL?v=1", url.GetAssetBundleUrlByName("WebGL", -1));
        Assert.Equal("http://127.0.0.1:8000/assetbundle/WebGL?v=42", url.GetAssetBundleUrlByName("WebGL", 42));

        var timed = new MilarelAssetBundleUrl("host", MilarelAssetBundleUrl.IfNotfoundVersionNumberTypes.CurrentTime);
        // With the CurrentTime fallback, the query value is the current Unix time in seconds. It
        // is parsed with the invariant culture so a decimal point reads the same everywhere, then
        // checked to be within five seconds of now.
        var version = double.Parse(timed.GetAssetBundleUrlByName("a", -1).Split('=')[1], System.Globalization.CultureInfo.InvariantCulture);
        Assert.InRange(version, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
    }

    [Fact]
    public void XorMaskingTwiceRestoresTheValue()
    {
        var seed = Xor.CreateRandomSeed(1234);
        // The seed is reproducible: the same input gives the same seed.
        Assert.Equal(seed, Xor.CreateRandomSeed(1234));
        // Masking changes the value, and masking again with the same seed restores it, for float,
        // double, int and ulong alike, down to ulong.MaxValue with every bit set.
        Assert.NotEqual(3.25f, Xor.Mask(3.25f, seed));
        Assert.Equal(3.25f, Xor.Mask(Xor.Mask(3.25f, seed), seed));
        Assert.Equal(-7.5, Xor.Mask(Xor.Mask(-7.5, seed), seed));
        Assert.Equal(99, Xor.Mask(Xor.Mask(99, seed), seed));
        Assert.Equal(ulong.MaxValue, Xor.Mask(Xor.Mask(ulong.MaxValue, seed), seed));
    }

    [Fact]
    public void XorMaskingABoolTwiceRestoresItWhateverTheSeed()
    {
        // The seeds tried are a generated one and two fixed neighbours, and the round trip must
        // hold for each.
        foreach (var seed in new[] { Xor.CreateRandomSeed(5), 0x12L, 0x13L })
        {
            Assert.True(Xor.Mask(Xor.Mask(true, seed), seed));
            Assert.False(Xor.Mask(Xor.Mask(false, seed), seed));
        }
        // Different seeds can give different masked forms of true, so a bool is really
        // transformed, not passed through.
        Assert.NotEqual(Xor.Mask(true, 0x12L), Xor.Mask(true, 0x13L));
    }

    [Fact]
    public void UnloadingABundleFreesItAndTheDependenciesOnlyItNeeded()
    {
        // Engine and the static bundle registry are reset so bundles loaded by earlier tests do
        // not show up in the counts below.
        Engine.Reset();
        AssetBundleResources.Dispose();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"));
        var storage = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Assetbundles")).FullName;
        foreach (var name in new[] { "soundpack", "sharedtables", "storedpack" })
        {
            // Each bundle file holds one AudioClip named fanfare, written in the text form that
            // Engine's AssetBundle reads.
            File.WriteAllText(Path.Combine(storage, name), "{assets:[{name:'fanfare',type:'AudioClip'}]}");
        }
        // The manifest lists sharedtables as a dependency of soundpack only; storedpack has none.
        var manifest = AssetBundle.LoadFromMemory(System.Text.Encoding.UTF8.GetBytes(
            "{assets:[{name:'manifest',type:'AssetBundleManifest',fields:{bundles:[{name:'soundpack',dependencies:['sharedtables']}]}}]}"));
        var bundleLoader = new AssetBundleLoader(null, manifest.LoadAsset<AssetBundleManifest>("manifest"));
        var loader = new GameObject("loader").AddComponent<ResourceLoader>();
        loader.AcceptAssetBundleLoader(bundleLoader);
        var loaded = 0;
        foreach (var bundle in new[] { "soundpack", "sharedtables", "storedpack" })
        {
            // Each callback adds the number of assets it received, so three loads of one asset
            // each total 3.
            loader.Load<AudioClip>("assetbundle://" + bundle + "/fanfare", (assets, data) => loaded += assets.Length);
        }
        // Half a second of frames lets the queued loads finish before they are counted.
        Engine.Run(0.5f);
        Assert.Equal(3, loaded);

        // Unloading storedpack, which nothing depends on, leaves the other two loaded.
        bundleLoader.Unload("storedpack");
        Assert.Equal(new[] { "sharedtables", "soundpack" }, AssetBundleResources.GetAllLoadedAssetBundleResource().Select(r => r.AssetBundleName).OrderBy(n => n));
        bundleLoader.UnloadByAssetBundleName("soundpack");
        // Unloading soundpack by name frees sharedtables with it, leaving the registry empty.
        Assert.Empty(AssetBundleResources.GetAllLoadedAssetBundleResource());
    }

    [Fact]
    public void CancellingOrDisposingTheLoaderEndsTheWaitForItsLoads()
    {
        Engine.Reset();
        AssetBundleResources.Dispose();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"));
        var storage = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Assetbundles")).FullName;
        File.WriteAllText(Path.Combine(storage, "soundpack"), "{assets:[{name:'fanfare',type:'AudioClip'}]}");
        var manifest = AssetBundle.LoadFromMemory(System.Text.Encoding.UTF8.GetBytes("{assets:[{name:'manifest',type:'AssetBundleManifest',fields:{bundles:[]}}]}"));
        var loader = new GameObject("loader").AddComponent<ResourceLoader>();
        loader.AcceptAssetBundleLoader(new AssetBundleLoader(null, manifest.LoadAsset<AssetBundleManifest>("manifest")));

        var queued = new ResourceLoadCompleteYieldInstruction();
        queued.AcceptLoadingInfo(loader.Load<AudioClip>("assetbundle://soundpack/fanfare", null));
        // CancelLoadAll before any frame has run ends the wait for a load that was only queued.
        loader.CancelLoadAll();
        Assert.False(queued.keepWaiting);

        var loading = new ResourceLoadCompleteYieldInstruction();
        loading.AcceptLoadingInfo(loader.Load<AudioClip>("assetbundle://soundpack/fanfare", null));
        // One 0.02 s frame starts the load without finishing it, so the instruction is still
        // waiting.
        Engine.Frame(0.02f);
        Assert.True(loading.keepWaiting);
        // Dispose ends the wait for a load that is already under way.
        loader.Dispose();
        Assert.False(loading.keepWaiting);
    }

    [Fact]
    public void StreamedDownloadsHandOnTheBytesReceivedAndReleaseTheirFile()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"));
        // Start is called again because another test may have stopped the shared server; it does
        // nothing while the server is running.
        BundleServer.Instance.Start();
        byte[] received = null;
        // A four-byte buffer makes the handler receive the body in several chunks, yet the
        // callback gets the whole body.
        var handler = new AssetbundleDownloadToMemoryHandler("commonassets", new byte[4], (name, bytes) => received = bytes);
        // BundleServer sets ASSETBUNDLE_HOST to its loopback address, and a false result here
        // means no network error.
        Assert.False(Download("http://" + Environment.GetEnvironmentVariable("ASSETBUNDLE_HOST") + "/assetbundle/commonassets", handler));
        Assert.Equal("{\"assets\": []}\n", System.Text.Encoding.UTF8.GetString(received));

        // A download that fails leaves its file closed, so it can be written again.
        var files = new AssetBundleFileStorage();
        // The port comes from AppServer.FreePort, and the download there must end in a network
        // error.
        Assert.True(Download("http://127.0.0.1:" + AppServer.FreePort() + "/commonassets", files.CreateStreamDownloadHundler("commonassets", 4)));
        // FileShare.None opens only if no other handle to the file is open, so this throws if the
        // failed handler left the file open.
        File.Open(files.AssetbundleFilePath("commonassets"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }

    /// <summary>Runs a download through the handler to its end, then disposes the request; true on a network error.</summary>
    private static bool Download(string url, DownloadHandlerScript handler)
    {
        // The using block disposes the request once isDone is set and the handler has received
        // everything.
        using (var request = UnityWebRequest.Get(url))
        {
            request.downloadHandler = handler;
            request.SendWebRequest();
            while (!request.isDone) Thread.Sleep(10);
            return request.isNetworkError;
        }
    }

    [Fact]
    public void AWaitsCallbackMayCancelAnotherWait()
    {
        Engine.Reset();
        var state = new MilarelSceneStateBase();
        var done = new List<string>();
        // The five-second wait carries the key "later" so it can be cancelled by name.
        state.Wait(5f, () => done.Add("later"), "later");
        state.Wait(0.5f, () =>
        {
            done.Add("first");
            state.CancelWait("later");
        });
        // Waits fire only in OnUpdateFrame. After 1 s of engine time, the 0.5 s wait runs and
        // cancels "later", so the pass after 5 more seconds fires nothing.
        Engine.Frame(1f);
        state.OnUpdateFrame();
        Engine.Frame(5f);
        state.OnUpdateFrame();
        Assert.Equal(new[] { "first" }, done);
    }

    [Fact]
    public void RsaParsesTheModulusAndExponentOfAGeneratedKey()
    {
        using (var provider = new RSACryptoServiceProvider(1024))
        {
            var key = provider.ExportParameters(false);
            // The public key is built by hand in DER. The modulus and exponent are INTEGERs (0x02)
            // inside a SEQUENCE (0x30), with a zero byte before the modulus so its top bit does
            // not make the INTEGER negative.
            var inner = Der(0x30, Concat(Der(0x02, Concat(new byte[] { 0 }, key.Modulus)), Der(0x02, key.Exponent)));
            var algorithm = Der(0x30, Concat(Der(0x06, new byte[] { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 }), new byte[] { 0x05, 0x00 }));
            // A BIT STRING (0x03) wraps that sequence; its first content byte, zero, is the count
            // of unused bits. An outer SEQUENCE joins it with the algorithm identifier.
            var publicKey = Der(0x30, Concat(algorithm, Der(0x03, Concat(new byte[] { 0 }, inner))));

            byte[] modulus = null, exponent = null;
            // The parser is a public static method on a type named RSA in the game's assembly,
            // reached by reflection through History's assembly.
            var parse = typeof(History).Assembly.GetType("RSA").GetMethod("SimpleParseASN1", BindingFlags.Public | BindingFlags.Static);
            // The two nulls fill the out parameters, and Invoke writes their values back into this
            // array.
            var arguments = new object[] { Convert.ToBase64String(publicKey), modulus, exponent };
            parse.Invoke(null, arguments);

            // The modulus comes back with its leading zero byte kept.
            Assert.Equal(Concat(new byte[] { 0 }, key.Modulus), (byte[])arguments[1]);
            Assert.Equal(key.Exponent, (byte[])arguments[2]);
        }
    }

    private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    private static byte[] Der(byte tag, byte[] content)
    {
        // DER length: content under 128 bytes takes a single length byte; 128 to 255 bytes take
        // 0x81 and one byte; longer content takes 0x82 and two bytes, high byte first. For
        // example, a 1024-bit modulus plus its zero byte is 129 bytes, giving 0x81 0x81.
        var length = content.Length < 128 ? new[] { (byte)content.Length }
            : content.Length < 256 ? new byte[] { 0x81, (byte)content.Length }
            : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
        return Concat(new[] { tag }, length, content);
    }
}
