/*
 * Stopwatch screen UI that forwards back, start and stop clicks through OnClickButtonEvent and
 * shows the running time and the best time. It can also fade the time text out with a DOTween
 * tween. ShowTimeText kills any running fade and restores full opacity, so it cancels
 * BeginFadeOutTimeText.
 */
using System;
using Milarel.Components.Common.Graphic.ImageNumber;
using UnityEngine;
using RenmeTra.UI;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace Milarel.UI.StopwatchScene
{
	public class StopwatchUi : AnimatorUiBase
	{
		public enum ButtonTypes
		{
			Back,
			Start,
			Stop,
		}
		public event Action<ButtonTypes> OnClickButtonEvent;

		[SerializeField]
		private Button backButton;
		[SerializeField]
		private Button startButton;
		[SerializeField]
		private Button stopButton;
		[SerializeField]
		private ImageNumber bestTimeText;
		[SerializeField]
		private ImageNumber timeText;
		[SerializeField]
		private Image secondsImage;

		/// <summary>
		/// Fade tween currently running, or null when there is none.
		/// </summary>
		Tween tween;

		protected override void OnAwakeUI()
		{
			backButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Back);
				}
			});

			stopButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Stop);
				}
			});

			startButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Start);
				}
			});
		}

		public void StopButtonEnabled(bool enable)
		{
			// Toggles the button's whole GameObject, not just its interactivity.
			stopButton.gameObject.SetActive(enable);
		}

		public void StartButtonEnabled(bool enable)
		{
			startButton.gameObject.SetActive(enable);
		}

		public void ShowTimeText()
		{
			DisposeFadeTween();
			timeText.color = new Color(timeText.color.r, timeText.color.g, timeText.color.b, 1);
		}

		public void BeginFadeOutTimeText(float duartionSeconds = 3)
		{
			// Tweens from a fixed start of 1 down to 0 over the given duration, whatever the
			// current alpha is. Each step writes only the alpha and keeps the RGB.
			tween = DOTween.To(() => 1f, (currentValue) =>
			{
				timeText.color = new Color(timeText.color.r, timeText.color.g, timeText.color.b, currentValue);
			}, 0, duartionSeconds);
		}

		public void AcceptTimeSeconds(float seconds)
		{
			// "n2" here uses the current culture, so separators follow the device settings; for
			// example, 3.456 becomes "3.46" under an English culture.
			timeText.text = seconds.ToString("n2");
		}

		public void AcceptDatas(LocalSaveData.Data.UserScore.StopWatchScoreData scoreData)
		{
			const float bestTimeMax = 9999.99f;

			if (scoreData.Played)
			{
				// For example, 12.345 shows as "12.35 seconds", and anything above 9999.99 shows
				// as the cap followed by " seconds".
				bestTimeText.text = scoreData.BestTime > bestTimeMax ? bestTimeMax + " seconds" : scoreData.BestTime.ToString("n2") + " seconds";
				secondsImage.gameObject.SetActive(true);
			}
			else
			{
				// Before the first play there is no best time, so the text is emptied and the
				// seconds image hidden.
				bestTimeText.text = string.Empty;
				secondsImage.gameObject.SetActive(false);
			}
		}

		private void DisposeFadeTween()
		{
			if (tween != null)
			{
				tween.Kill();
				tween = null;
			}
		}

		override protected void OnDestroyUI()
		{
			// Kills the fade first so it stops writing to timeText once the UI is torn down.
			DisposeFadeTween();
			backButton.onClick.RemoveAllListeners();
			startButton.onClick.RemoveAllListeners();
			stopButton.onClick.RemoveAllListeners();
			base.OnDestroyUI();
		}
	}
}
