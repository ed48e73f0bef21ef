/*
 * Message dialog that hides both its close and cancel buttons on awake. Setup sets the title, the
 * body text and whether rich text is parsed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.Common.Dialog
{
	public class MessageDialogUI : DialogUi
	{
		[SerializeField]
		private Text messageText;

		protected override void OnAwakeUI()
		{
			EnableCancelButton = false;
			EnableCloseButton = false;
			base.OnAwakeUI();
		}

		public void Setup(string dialogTitle, string dialogMessage, bool richText = true)
		{
			AcceptTitleString(dialogTitle);
			messageText.text = dialogMessage;
			// With richText false, markup tags appear as literal text.
			messageText.supportRichText = richText;
		}

		protected override void OnDestroyUI()
		{
			base.OnDestroyUI();
		}
	}
}
