/*
 * Pause dialog that turns clicks on its cancel, retry and finish buttons into one
 * OnClickButtonEvent carrying the matching ButtonTypes value. Listeners are attached on awake and
 * removed from all three buttons on destroy.
 */
using System;
using UnityEngine;
using RenmeTra.UI;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Milarel.UI.RunScene.Controller
{
	public class PauseDialogUi : AnimatorUiBase
	{
		public enum ButtonTypes
		{
			Cancel,
			Retry,
			Finish,
		}
		public event Action<ButtonTypes> OnClickButtonEvent;

		[SerializeField]
		private Button cancelButton;
		[SerializeField]
		private Button retryButton;
		[SerializeField]
		private Button finishButton;

		protected override void OnAwakeUI()
		{
			// Each lambda checks for subscribers first, so a click with nobody listening does
			// nothing.
			cancelButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Cancel);
				}
			});

			retryButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Retry);
				}
			});

			finishButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Finish);
				}
			});
		}
		override protected void OnDestroyUI()
		{
			base.OnDestroyUI();
			// RemoveAllListeners also drops any listeners that other code added to these buttons.
			cancelButton.onClick.RemoveAllListeners();
			retryButton.onClick.RemoveAllListeners();
			finishButton.onClick.RemoveAllListeners();
		}
	}
}
