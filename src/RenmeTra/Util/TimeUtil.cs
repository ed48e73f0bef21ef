/*
 * Returns the current time as Unix seconds or as milliseconds counted from DateTime ticks.
 */
using System;
using UnityEngine;

namespace RenmeTra.Util
{
	public class TimeUtil
	{
		private static readonly DateTime unixEpochDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 現在のUnix時間を取得
		/// </summary>
		/// <returns>UnixEpoch</returns>
		public static double GetCurrentUnixTime()
		{
#pragma warning disable
			DateTime now = DateTime.Now;
			now = now.ToUniversalTime();
			return now.Subtract(unixEpochDateTime).TotalSeconds;
#pragma warning restore
		}

		/// <summary>
		/// 現在の時刻を取得
		/// </summary>
		/// <returns>TotalMilliseconds</returns>
		public static long GetCurrentTimeMilliseconds()
		{
			// Ticks count 100 ns from year 1 in local time; dividing by 10000 gives milliseconds
			// since then, not since 1970.
			return DateTime.Now.Ticks / 10000;
		}
	}
}
