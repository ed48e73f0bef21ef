/*
 * Checks small utilities directly, without booting the program: text case and key-value
 * conversion, number shortening, clock and server time formatting, a wait that ignores the time
 * scale, camera edge points, vector conversions, resource names and a sprite lookup from a bundle
 * built in memory. Tests that need frames or objects call Engine.Reset first and step time with
 * Engine.Run. Server time is static state, so the time test sets IsReady false before its own
 * AcceptServerTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Milarel.Common.ClassExtension;
using Milarel.Common.Network;
using Milarel.Common.Resource;
using Milarel.Common.ScriptableObjects;
using Milarel.Util;
using RenmeTra.Util;
using RenmeTra.Util.Coroutine;
using UnityEngine;
using Xunit;

/// <summary>The utilities beside the components, on values chosen here.</summary>
public class UtilityTests
{
    /// <summary>
    /// A bare behaviour that only hosts the coroutine.
    /// </summary>
    public class Waiting : MonoBehaviour
    {
    }

    [Fact]
    public void TextUtilitiesConvertCaseSplitPairsAndShortenNumbers()
    {
        Assert.Equal("StageSelectScene", TextUtil.ConvertCamelCaseFromSnakeCase("stage_select_scene"));
        // Leading and empty segments drop out, while a string of only underscores comes back as
        // given.
        Assert.Equal("AB", TextUtil.ConvertCamelCaseFromSnakeCase("__a_b"));
        Assert.Equal("__", TextUtil.ConvertCamelCaseFromSnakeCase("__"));
        // An upper-case run before a capital splits before its last letter: HTTPRequest gives
        // http_request.
        Assert.Equal("http_request_id", TextUtil.ConvertSnakeCaseFromCamelCase("HTTPRequestId"));
        Assert.Equal("Run", TextUtil.ToTitleUpper("run"));
        Assert.Equal("rUN", TextUtil.ToTitleLower("RUN"));
        // An empty string throws rather than returning empty.
        Assert.Throws<ArgumentOutOfRangeException>(() => TextUtil.ToTitleUpper(""));
        var pairs = "a = b c; k=1,k=2, skipped, =v";
        // Pairs split on ; and , and inner spaces go, so "b c" is bc; a piece with no = is
        // skipped, an empty key is kept, and by default the first k wins.
        Assert.Equal(new Dictionary<string, string> { { "a", "bc" }, { "k", "1" }, { "", "v" } }, TextUtil.ConvertDictionaryFromKeyValue(pairs));
        // With true the later duplicate overwrites, so k is 2.
        Assert.Equal("2", TextUtil.ConvertDictionaryFromKeyValue(pairs, true)["k"]);
        Assert.Empty(TextUtil.ConvertDictionaryFromKeyValue(null));

        Assert.Equal("999", TextFormatUtility.ToAssetValue(999));
        // Shortening truncates rather than rounds: 1,999,999 is 1.9m, not 2.0m.
        Assert.Equal("1.9m", TextFormatUtility.ToAssetValue(1999999));
        Assert.Equal("999.9m", TextFormatUtility.ToAssetValue(999999999));
        Assert.Equal("2.5t", TextFormatUtility.ToAssetValue(2500000000000));
        Assert.Equal("  5.3k", TextFormatUtility.ToAssetValueForImageNumber(5300));
        Assert.Equal("12* ", TextFormatUtility.ToAssetValueForImageNumber(12));
        // Angle brackets become full-width ones, so the tags show as text.
        Assert.Equal("＜b＞run＜/b＞", TextFormatUtility.ToInvalidationRichTextTag("<b>run</b>"));
    }

    [Fact]
    public void TimesComeFromTheClockAndTheServerAndFormatAsDocumented()
    {
        Assert.InRange(TimeUtil.GetCurrentUnixTime() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -1, 1);
        // DateTime ticks are 10,000 per millisecond; the helper's value may trail the later
        // reading by up to a second.
        Assert.InRange(TimeUtil.GetCurrentTimeMilliseconds() - DateTime.Now.Ticks / 10000, -1000, 0);

        MilarelServerDateTime.IsReady = false;
        Assert.Throws<InvalidOperationException>(() => MilarelServerDateTime.NowUtc);
        // 90061 seconds is 1 day 1 hour 1 minute 1 second, i.e. 1970-01-02 01:01:01 UTC.
        MilarelServerDateTime.AcceptServerTime(90061);
        // Server time advances with the clock from the accepted value.
        Assert.InRange(MilarelServerDateTime.NowUtc.UnixTimestamp, 90061, 90062);
        Assert.Equal(2, MilarelServerDateTime.NowUtc.Day);
        Assert.Equal("01:01:01", MilarelServerDateTime.NowUtc.ToHHmmssFormat());
        Assert.Equal(DateTimeKind.Local, MilarelServerDateTime.Now.Kind);

        var local = new DateTime(1970, 1, 2, 1, 1, 1, DateTimeKind.Utc).ToLocalTime();
        Assert.Equal(local.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), MilarelServerDateTime.UnixTimeToLocaTimeyyyyMMddHHmmssFormat(90061, true));
        // Fractions of a second are dropped.
        Assert.Equal(local.ToString("MM.dd", CultureInfo.InvariantCulture), MilarelServerDateTime.UnixTimeToLocalTimeMMddFormat(90061.9));
        Assert.Equal(local.ToString("ddd", new CultureInfo("ja-JP")), MilarelServerDateTime.UnixTimeToLocalTimeString(90061, "ddd"));
        Assert.Equal(local, MilarelServerDateTime.UnixTimeToLocalDateTimeClass(90061.5));
        // Plain seconds carry hours past 24: 90061 is 25:01:01.
        Assert.Equal("25:01:01", MilarelServerDateTime.SecondsToHHmmssFormat(90061));
        // Login strings give whole days once past a day, else hours; under a minute gives its own
        // mark.
        Assert.Equal("3日前", MilarelServerDateTime.GetLoginTimeString(3 * 86400 + 5 * 3600));
        Assert.Equal("2時間前", MilarelServerDateTime.GetLoginTimeString(7200));
        Assert.Equal("○", MilarelServerDateTime.GetLoginTimeString(59));
    }

    [Fact]
    public void WaitForVariableSecondsStretchesTheWaitByItsRateWhateverTheTimeScale()
    {
        Engine.Reset();
        var waiting = new GameObject("waiting").AddComponent<Waiting>();
        var waited = -1f;
        IEnumerator Wait()
        {
            // One second stretched by the 0.5 rate is two seconds of unscaled time.
            yield return new WaitForVariableSeconds(1f) { SpeedRate = 0.5f };
            waited = Time.unscaledTime;
        }
        // A time scale of zero shows the wait counts unscaled time.
        Time.timeScale = 0f;
        waiting.StartCoroutine(Wait());
        // 1.9 seconds in 0.1 steps is short of the 2 needed.
        Engine.Run(1.9f, 0.1f);
        Assert.Equal(-1f, waited);
        // 0.2 more crosses it on the 2.0 step, which is the time recorded.
        Engine.Run(0.2f, 0.1f);
        Assert.Equal(2f, waited, 3);
        // Restores the time scale that all later tests share.
        Time.timeScale = 1f;
    }

    [Fact]
    public void SmallHelpersGiveTheirDocumentedResults()
    {
        Engine.Reset();
        var camera = new GameObject("camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(10, 0, -10);
        // An orthographic camera of size 5 on the 960 x 740 screen: 10 units high.
        Assert.True(new Vector3(10 - 480 * 10f / 740, 5, 0) == camera.ScreenUpperLeftEdgePointToWorldPoint());
        Assert.True(new Vector3(10 + 480 * 10f / 740, -5, 0) == camera.ScreenLowerRightEdgePointToWorldPoint());
        // Conversions add a zero z and drop z.
        Assert.Equal(new Vector3Int(3, 4, 0), new Vector2Int(3, 4).ToVecter3Int());
        Assert.Equal(new Vector2Int(3, 4), new Vector3Int(3, 4, 7).ToVecter2Int());
        Assert.Equal("ms_12", MilarelResourcePath.GetMsModelAssetbundleName(12));
        Assert.Equal("assetbundle://ms_12/BattleUnit", MilarelResourcePath.GetMsModelResourceUri(12));

        // JSON-like text that the engine loads as a bundle holding one asset of this type.
        var bundle = "{assets:[{name:'alerts',type:'HomeGovernmentAlertImageSprites',fields:{sprites:["
            + "{PositionStatus:1,sprite:'Alerts/ally'},{PositionStatus:2,sprite:'Alerts/rival'},{PositionStatus:2,sprite:'Alerts/other'}]}}]}";
        var alerts = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(bundle)).LoadAsset<HomeGovernmentAlertImageSprites>("alerts");
        // With two entries for status 2 the first one wins.
        Assert.Equal("Alerts/rival", alerts.GetDisplaySprite(2).name);
        // A status with no entry gives null.
        Assert.Null(alerts.GetDisplaySprite(5));
    }
}
