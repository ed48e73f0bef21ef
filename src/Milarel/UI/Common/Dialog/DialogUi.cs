/*
 * Base dialog that maps its close, cancel, OK and black-curtain buttons to one OnClickButtonEvent,
 * tagged with a ButtonTypes value. Listeners are attached in OnAwakeUI and removed in OnDestroyUI.
 * Properties show or hide the close and cancel areas and resize the content area. Every layout
 * setter skips RectTransforms that are not assigned.
 */
using RenmeTra.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Milarel.UI.Common.Dialog
{
	public class DialogUi : AnimatorUiBase
	{
		public enum ButtonTypes
		{
			Close,
			Ok,
			Cancel,
			BlackCurtain
		}

		[SerializeField]
		private bool enableCloseButton;

		[SerializeField]
		private bool enableCancelButton;

		[SerializeField]
		private Text titleText;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private Button cancelButton;

		[SerializeField]
		private Button okButton;

		[SerializeField]
		private Button blackCurtainAsButton;

		[SerializeField]
		private RectTransform contentArea;

		[SerializeField]
		private RectTransform closeButtonArea;

		[SerializeField]
		private RectTransform cancelButtonArea;

		[SerializeField]
		private RectTransform titleArea;

		public event Action<ButtonTypes> OnClickButtonEvent;

		public bool EnableCloseButton
		{
			get
			{
				return enableCloseButton;
			}
			set
			{
				enableCloseButton = value;
				// The flag is stored even when the areas are missing; only the layout step is
				// skipped.
				if (closeButtonArea != null)
				{
					closeButtonArea.gameObject.SetActive(enableCloseButton);
				}
				if (titleArea != null && closeButtonArea != null)
				{
					if (value)
					{
						// The title gives up the close area's width plus 4 units, e.g. a 40-wide
						// area gives sizeDelta x -44 and anchoredPosition x -44.
						titleArea.sizeDelta = new Vector2(-(closeButtonArea.rect.width + 4f), 0f);
						titleArea.anchoredPosition = new Vector2(-(closeButtonArea.rect.width + 4f), 0f);
					}
					else
					{
						titleArea.sizeDelta = new Vector2(0f, 0f);
						titleArea.anchoredPosition = Vector2.zero;
					}
				}
			}
		}

		public bool EnableCancelButton
		{
			get
			{
				return enableCancelButton;
			}
			set
			{
				enableCancelButton = value;
				if (cancelButtonArea != null)
				{
					cancelButtonArea.gameObject.SetActive(enableCancelButton);
				}
			}
		}

		public float Width
		{
			get
			{
				// Returns 0 without a content area; the setter then does nothing.
				return contentArea == null ? 0f : contentArea.rect.width;
			}
			set
			{
				if (contentArea != null)
				{
					// Resizes along one axis around the current anchors.
					contentArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
				}
			}
		}

		public float Height
		{
			get
			{
				return contentArea == null ? 0f : contentArea.rect.height;
			}
			set
			{
				if (contentArea != null)
				{
					contentArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value);
				}
			}
		}

		protected override void OnAwakeUI()
		{
			base.OnAwakeUI();
			// All four buttons must be assigned, or this throws NullReferenceException.
			okButton.onClick.AddListener(OnClickOk);
			closeButton.onClick.AddListener(OnClickClose);
			cancelButton.onClick.AddListener(OnClickCancel);
			blackCurtainAsButton.onClick.AddListener(OnClickBlackCurtain);
		}

		public void AcceptTitleString(string dialogTitle)
		{
			titleText.text = dialogTitle;
		}

		private void OnClickCancel()
		{
			// A click with no subscribers is simply ignored.
			if (this.OnClickButtonEvent != null)
			{
				this.OnClickButtonEvent(ButtonTypes.Cancel);
			}
		}

		private void OnClickClose()
		{
			if (this.OnClickButtonEvent != null)
			{
				this.OnClickButtonEvent(ButtonTypes.Close);
			}
		}

		private void OnClickOk()
		{
			if (this.OnClickButtonEvent != null)
			{
				this.OnClickButtonEvent(ButtonTypes.Ok);
			}
		}

		private void OnClickBlackCurtain()
		{
			if (this.OnClickButtonEvent != null)
			{
				this.OnClickButtonEvent(ButtonTypes.BlackCurtain);
			}
		}

		protected override void OnDestroyUI()
		{
			base.OnDestroyUI();
			// This removes every runtime listener on these buttons, including ones not added by
			// this class.
			okButton.onClick.RemoveAllListeners();
			closeButton.onClick.RemoveAllListeners();
			cancelButton.onClick.RemoveAllListeners();
			blackCurtainAsButton.onClick.RemoveAllListeners();
		}
	}
}
