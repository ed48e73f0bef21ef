/*
 * Message dialog with a panel that can be switched on and off around the dialog's controls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.Common.Dialog
{
	public class CancelableMessageDialogUI : DialogUi
	{
		[SerializeField]
		private Text messageText;

		[SerializeField]
		private Image uiControlDisablePanel;

		protected override void OnAwakeUI()
		{
			base.OnAwakeUI();
		}

		public void Setup(string dialogTitle, string dialogMessage)
		{
			AcceptTitleString(dialogTitle);
			messageText.text = dialogMessage;
		}

		public void StartControlAllDisable()
		{
			// Start and End don't count nesting, so one End call deactivates the panel after any
			// number of Starts.
			uiControlDisablePanel.gameObject.SetActive(true);
		}

		public void EndControlAllDisable()
		{
			uiControlDisablePanel.gameObject.SetActive(false);
		}

		protected override void OnDestroyUI()
		{
			base.OnDestroyUI();
		}
	}
}
