/*
 * Estimates the current server time and formats Unix timestamps as local date and time strings.
 * AcceptServerTime has to run first: it stores the latest server timestamp and the Unity realtime
 * at which it arrived in static fields, and sets IsReady. Until then NowUtc, and so Now, throw
 * InvalidOperationException. NowUtc adds the realtime elapsed since that moment to the stored
 * timestamp and builds an instance through Initialize. Now and the UnixTimeTo helpers then call
 * ConvertLocalTime, so the date-part properties and ToString overloads show UTC or device-local
 * time depending on which path built the value.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Milarel.Common.Network
{
    [Serializable]
    public struct MilarelServerDateTime : IFormattable
    {
        /// <summary>
        /// Now値を利用してよいか
        /// </summary>
        public static bool IsReady = false;
        /// <summary>
        /// Initialize adds Unix seconds to this UTC epoch, so the wrapped DateTime starts out with
        /// Kind Utc.
        /// </summary>
        static readonly DateTime unixEpochDateTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Holds UTC after Initialize and device-local time after ConvertLocalTime; a
        /// default-constructed instance wraps DateTime's default value.
        /// </summary>
        private DateTime localDateTime;

        /// <summary>
        /// UNIX時間として提供された日時
        /// </summary>
        public double UnixTimestamp { get; private set; }

        #region ローカルDateTimeのラッパー

        public int Day
        {
            get { return this.localDateTime.Day; }
        }

        public DayOfWeek DayOfWeek
        {
            get { return this.localDateTime.DayOfWeek; }
        }

        public int DayOfYear
        {
            get { return this.localDateTime.DayOfYear; }
        }

        public int Hour
        {
            get { return this.localDateTime.Hour; }
        }

        public DateTimeKind Kind
        {
            get { return this.localDateTime.Kind; }
        }

        public int Millisecond
        {
            get { return this.localDateTime.Millisecond; }
        }

        public int Minute
        {
            get { return this.localDateTime.Minute; }
        }

        public int Month
        {
            get { return this.localDateTime.Month; }
        }

        public int Second
        {
            get { return this.localDateTime.Second; }
        }

        public long Ticks
        {
            get { return this.localDateTime.Ticks; }
        }

        public TimeSpan TimeOfDay
        {
            get { return this.localDateTime.TimeOfDay; }
        }

        public int Year
        {
            get { return this.localDateTime.Year; }
        }

        #endregion

        /// <summary>
        /// サーバ時刻を取得する
        /// </summary>
        /// <param name="serverTimestamp">小数点第3位までの秒数(ミリ秒)までの情報を含んでいる</param>
        public static void AcceptServerTime (long serverTimestamp)
        {
            //推定時間を算定するために、直近の初報を利用する
            timeSinceAcceptedtServerUnixTime = Time.realtimeSinceStartup;
            // Both static fields are overwritten on every call, so estimates are always measured
            // from the most recent server report.
            recentServerUnixTimestamp = serverTimestamp;
            // AcceptServerTime only ever sets this flag and never clears it.
            IsReady = true;
        }

        /// <summary>
        /// Server Unix seconds from the latest AcceptServerTime call; NowUtc adds elapsed realtime
        /// to it.
        /// </summary>
        static double recentServerUnixTimestamp;
        /// <summary>
        /// Time.realtimeSinceStartup captured when the latest server timestamp arrived.
        /// </summary>
        static float timeSinceAcceptedtServerUnixTime;

        /// <summary>
        /// 現在時間(ローカルタイム）を取得する
        /// </summary>
        public static MilarelServerDateTime Now
        {
            get
            {
                // Goes through NowUtc, so Now throws the same exception before any server time is
                // accepted.
                MilarelServerDateTime nowDateTime = NowUtc;

                // The conversion acts on this local copy, so NowUtc values handed out elsewhere
                // stay UTC.
                nowDateTime.ConvertLocalTime ();

                return nowDateTime;
            }
        }

        /// <summary>
        /// 現在時間（サーバ時間）を取得する
        /// </summary>
        public static MilarelServerDateTime NowUtc
        {
            get
            {
                if (!IsReady) {
                    throw new InvalidOperationException ("Server Time dos not accepted.");
                }

                var nowDateTime = new MilarelServerDateTime ();
                // Example: a timestamp of 1,700,000,000 accepted at realtime 10.0, read at
                // realtime 25.5, gives 1,700,000,015.5 seconds.
                nowDateTime.Initialize (recentServerUnixTimestamp + (Time.realtimeSinceStartup - timeSinceAcceptedtServerUnixTime));
                return nowDateTime;
            }
        }

        /// <summary>
        /// 現在時刻を初期化する
        /// </summary>
        private void Initialize (double nowServerUnixTime)
        {
            UnixTimestamp = nowServerUnixTime;
            // UnixTimestamp keeps the raw Unix seconds even after ConvertLocalTime shifts
            // localDateTime.
            localDateTime = unixEpochDateTime.AddSeconds (nowServerUnixTime);
        }

        public string ToString (IFormatProvider provider)
        {
            return this.localDateTime.ToString (provider);
        }

        public string ToString (string format)
        {
            return this.localDateTime.ToString (format);
        }

        public string ToString (string format, IFormatProvider formatProvider)
        {
            return this.localDateTime.ToString (format, formatProvider);
        }


        /// <summary>
        /// UTCで指定されている時刻をローカルタで提供する
        /// </summary>
        private void ConvertLocalTime ()
        {
            // ToLocalTime uses the device time zone; the value built by Initialize has Kind Utc,
            // so it is shifted and comes back with Kind Local.
            localDateTime = localDateTime.ToLocalTime ();
        }

        /// <summary>
        /// "00:00:00" 形式の文字を取得する
        /// </summary>
        public string ToHHmmssFormat ()
        {
            // Reads the wrapped value, so the result is local time for Now-built values and UTC
            // for NowUtc-built ones.
            return string.Format ("{0:00}:{1:00}:{2:00}", Hour, Minute, Second);
        }

        /// <summary>
        /// 秒を"00:00:00"形式に変更する
        /// </summary>
        public static string SecondsToHHmmssFormat (int seconds)
        {
            // Days are folded into the hour field, so hours can exceed 23: 90061 seconds is 1 day
            // 1 h 1 m 1 s and prints "25:01:01".
            TimeSpan time = new TimeSpan (0, 0, seconds);
            return string.Format ("{0:00}:{1:00}:{2:00}", time.Hours + time.Days * 24, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// UNIX ServerTime -> DateTime "yyyy.MM.dd HH:mm:ss" 変換
        /// </summary>
        public static string UnixTimeToLocaTimeyyyyMMddHHmmssFormat (double unixTime, bool useSlash = false)
        {
            MilarelServerDateTime datetime = UnixTimeToLocalDateTime (unixTime);

            // The year is padded to four digits and the other fields to two; useSlash only changes
            // the two date separators from dots to slashes.
            return string.Format ("{0:0000}{1}{2:00}{3}{4:00} {5:00}:{6:00}:{7:00}",
                                  datetime.Year, useSlash ? "/" : ".",
                                  datetime.Month, useSlash ? "/" : ".",
                                  datetime.Day, datetime.Hour, datetime.Minute, datetime.Second);
        }

        /// <summary>
        /// UNIX ServerTime -> DateTime "MM.dd" 変換
        /// </summary>
        public static string UnixTimeToLocalTimeMMddFormat (double unixTime)
        {
            MilarelServerDateTime datetime = UnixTimeToLocalDateTime (unixTime);

            return string.Format ("{0:00}.{1:00}", datetime.Month, datetime.Day);
        }

        /// <summary>
        /// UNIX ServerTime -> DateTime "yyyy.MM.dd" 変換
        /// </summary>
        public static string UnixTimeToLocalTimeyyyyMMddFormat (double unixTime)
        {
            MilarelServerDateTime datetime = UnixTimeToLocalDateTime (unixTime);

            return string.Format ("{0:0000}.{1:00}.{2:00}", datetime.Year, datetime.Month, datetime.Day);
        }

        /// <summary>
        /// UNIX ServerTime -> DateTime "HH:mm:ss" 変換
        /// </summary>
        public static string UnixTimeToLocalTimeHHmmssFormat (double unixTime)
        {
            MilarelServerDateTime datetime = UnixTimeToLocalDateTime (unixTime);

            return string.Format ("{0:00}:{1:00}:{2:00}", datetime.Hour, datetime.Minute, datetime.Second);
        }

        /// <summary>
        /// UNIX ServerTime -> DateTime string 変換
        /// </summary>
        public static string UnixTimeToLocalTimeString (double unixTime, string format)
        {
            MilarelServerDateTime datetime = UnixTimeToLocalDateTime (unixTime);

            //管理画面入力をjaに合わせているので、表示指定を合わせる
            CultureInfo jaCulture = new CultureInfo ("ja-JP", false);
            // Formatting with ja-JP makes culture-dependent specifiers, such as month or weekday
            // names, render the same on every device.
            return datetime.ToString (format, jaCulture);
        }

        /// <summary>
        /// UNIX Time から作成されたDateTimeを取得する
        /// </summary>
        public static MilarelServerDateTime CreateFromUnixTime (double unixTime)
        {
            // Returns the local-converted value, not UTC, so it matches Now rather than NowUtc.
            return UnixTimeToLocalDateTime (unixTime);
        }

        public static DateTime UnixTimeToLocalDateTimeClass (double unixTime)
        {
            MilarelServerDateTime datetime = UnixTimeToLocalDateTime (unixTime);
            // The copy takes only whole fields, so milliseconds are dropped and the result has
            // Kind Unspecified.
            return new DateTime (datetime.Year, datetime.Month, datetime.Day,
                                 datetime.Hour, datetime.Minute, datetime.Second);
        }

        /// <summary>
        /// UNIK時間からDateTimeを生成 
        /// </summary>
        public static MilarelServerDateTime UnixTimeToLocalDateTime (double unixTime)
        {
            MilarelServerDateTime dateTime = new MilarelServerDateTime ();
            dateTime.Initialize (unixTime);
            // Every UnixTimeTo helper goes through this conversion, so all of them format in the
            // device's time zone.
            dateTime.ConvertLocalTime ();

            return dateTime;
        }

        /// <summary>
        /// ログインからの時間文字列を取得
        /// </summary>
        public static string GetLoginTimeString (int timeSpanSeconds)
        {
            // Only the largest nonzero unit is reported: 90000 seconds gives "1日前", 3700 gives
            // "1時間前" and 120 gives "2分前".
            TimeSpan timeSpan = new TimeSpan (0, 0, 0, timeSpanSeconds);

            if (0 < timeSpan.Days) {
                return timeSpan.Days.ToString () + "日前";
            } else if (0 < timeSpan.Hours) {
                return timeSpan.Hours.ToString () + "時間前";
            } else if (0 < timeSpan.Minutes) {
                return timeSpan.Minutes.ToString () + "分前";
            }

            // Anything under one minute, including zero and negative spans, falls through to this
            // mark.
            return "○";
        }
    }
}
