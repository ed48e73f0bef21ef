/*
 * In-run HUD that shows the remaining time split across two image-number fields and reports pause
 * button clicks through OnClickButtonEvent.
 */
using System;
using System.Globalization;
using Milarel.Components.Common.Graphic.ImageNumber;
using UnityEngine;
using RenmeTra.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Milarel.UI.RunScene.Controller
{
	public class RunUi : AnimatorUiBase
	{
		public enum ButtonTypes
		{
			Pasue,
			UnPause,
		}
		public event Action<ButtonTypes> OnClickButtonEvent;

		[SerializeField]
		private ImageNumber timeTextSeconds;
		[SerializeField]
		private ImageNumber timeTextComma;
		[SerializeField]
		private Button pauseButton;

		protected override void OnAwakeUI()
		{
			// This class only ever raises Pasue.
			pauseButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Pasue);
				}
			});
		}

		public void AcceptPauseButtonEnabled(bool enable)
		{
			// Hides the button's whole GameObject rather than just making it non-interactive.
			pauseButton.gameObject.SetActive(enable);
		}

		public void AcceptTimeLimit(float seconds)
		{
			// Invariant "n2" always gives two decimals with a '.' separator plus ',' grouping. For
			// example, 12.345 becomes "12.35", which splits into "12." and "35", and 1234.5
			// becomes "1,234.50", which splits into "1,234." and "50".
			var timeParts = seconds.ToString("n2", CultureInfo.InvariantCulture).Split('.');
			timeTextSeconds.text = timeParts[0] + ".";
			timeTextComma.text = timeParts[1];
		}

		override protected void OnDestroyUI()
		{
			pauseButton.onClick.RemoveAllListeners();
			base.OnDestroyUI();
		}
	}
}
