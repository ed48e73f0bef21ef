/*
 * Gives scene states timed waits and an optional periodic call, both driven by OnUpdateFrame with
 * unscaled frame time so a changed time scale does not affect them. Waits are advanced first, then
 * the periodic timer, once per frame. The periodic call stops when the state exits through OnExit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using RenmeTra.SceneFsm;
using RenmeTra.UI;

namespace Milarel.Common {
	/// <summary>
	/// シーンの状態のベースクラス. 待機と定期実行の機能を提供します
	/// </summary>
	public class MilarelSceneStateBase : SceneStateBase {

		#region Periodic Invoke

		private InvokeInfo invokeInfo;

		public override void OnEnterState(object parameter) {

		}

		public override void OnExitState() {

		}

		public virtual void OnPeriodicInvoke() {
			// 定期実行させる処理
		}

		public override void OnUpdateFrame() {
			// Unscaled delta keeps waits running while the time scale is zero.
			UpdateWaitSec(Time.unscaledDeltaTime);

			// Fires at most once per frame, however long the frame was.
			if ( invokeInfo != null && invokeInfo.Check(Time.unscaledDeltaTime)) {
				OnPeriodicInvoke();
			}
		}

		public override void OnExit() {
			FinishPeriodicInvokeInState();
			base.OnExit();
		}

		protected void BeginPeriodicInvokeInState(float intervalSeconds) {
			invokeInfo = new InvokeInfo {
				CurrentSeconds = 0,
				IntervalSeconds = intervalSeconds,
			};
		}

		protected void FinishPeriodicInvokeInState() {
			// Dropping the timer stops OnPeriodicInvoke; BeginPeriodicInvokeInState can restart it
			// from zero.
			invokeInfo = null;
		}

		private class InvokeInfo {
			public float CurrentSeconds;
			public float IntervalSeconds;

			public bool Check(float deltaTime) {
				CurrentSeconds += deltaTime;
				if (CurrentSeconds >= IntervalSeconds) {
					// The overshoot is discarded: with a 1.0 interval and 0.6-second frames, the
					// call fires at 1.2 and the timer restarts at 0, not 0.2.
					CurrentSeconds = 0;
					return true;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// Walks a copy backwards, so that a callback that adds a wait does not have it counted
		/// before the next frame, and one that cancels a wait does not shift the entries left.
		/// </summary>
		protected void UpdateWaitSec(float deltaTime) {
			if (waitInfos.Any()) {
				WaitInfo[] pendingInfos = waitInfos.ToArray();
				for (int index = pendingInfos.Length - 1; 0 <= index; index--) {
					// A wait cancelled by an earlier callback in this frame is skipped.
					if (!waitInfos.Contains(pendingInfos[index])) {
						continue;
					}
					pendingInfos[index].CurrentWaitSec += deltaTime;

					// The wait completes on the first frame where elapsed time reaches WaitSec:
					// Wait(0.5) with 0.2-second frames fires on the third frame, at 0.6.
					if (pendingInfos[index].CurrentWaitSec >= pendingInfos[index].WaitSec) {
						WaitInfo waitInfo = pendingInfos[index];
						waitInfos.Remove(waitInfo);
						if (waitInfo.CompleteWaitCallback != null) {
							waitInfo.CompleteWaitCallback();
						}
						waitInfo.Dispose();
					}
				}
			}
		}
		#endregion

		#region Wait

		/// <summary>
		/// Pending waits in the order they were added; named entries are unique by name.
		/// </summary>
		private readonly List<WaitInfo> waitInfos = new List<WaitInfo>();

		private class WaitInfo {
			public readonly string Name;
			public float CurrentWaitSec;

			public float WaitSec { get; private set; }
			public Action CompleteWaitCallback { get; private set; }

			public WaitInfo(float waitSec, Action completeWaitCallback, string waitInfoName = null) {
				CurrentWaitSec = 0;
				WaitSec = waitSec;
				CompleteWaitCallback = completeWaitCallback;
				Name = waitInfoName;
			}

			public void Dispose() {
				CompleteWaitCallback = null;
			}
		}

		public void Wait(float sec, Action callback = null, string waitIdentifier = null) {

			// While a wait with this name is pending, a new one is ignored and the first keeps its
			// time and callback. Unnamed waits are never merged.
			if (waitIdentifier != null && waitInfos.Any(waitInfo => waitInfo.Name == waitIdentifier)) {
				return;
			}
			waitInfos.Add(new WaitInfo(sec, callback, waitIdentifier));
		}

		public void CancelWait(string waitIdentifier) {
			// Passing null matches the first unnamed wait. An unknown name does nothing.
			WaitInfo info = waitInfos.FirstOrDefault(waitInfo => waitInfo.Name == waitIdentifier);
			if (info == null) {
				return;
			}
			waitInfos.Remove(info);
			// Nulls the callback, so the wait cannot fire even though UpdateWaitSec may still hold
			// it in its copy.
			info.Dispose();
		}

		#endregion

	}
}
