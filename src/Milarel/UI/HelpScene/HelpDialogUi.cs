using System;
using System.Collections.Generic;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.HelpScene
{
	/// <summary>
	/// Help dialog showing one page of the help table: its title, description and image. Each
	/// button is reported through OnClickButtonEvent; the scene moves between the pages.
	/// </summary>
	public class HelpDialogUi : AnimatorUiBase
	{
		public enum ButtonTypes
		{
			Close,
			Next,
			Prev,
		}

		[SerializeField] private Button closeButton = null;
		[SerializeField] private Button nextButton = null;
		[SerializeField] private Button prevButton = null;
		[SerializeField] private Text titleText = null;
		[SerializeField] private Text descriptionText = null;
		[SerializeField] private Text pageText = null;
		[SerializeField] private Image helpImage = null;

		public event Action<ButtonTypes> OnClickButtonEvent;

		protected override void OnAwakeUI()
		{
			closeButton.onClick.AddListener(() => SendClickButtonEvent(ButtonTypes.Close));
			nextButton.onClick.AddListener(() => SendClickButtonEvent(ButtonTypes.Next));
			prevButton.onClick.AddListener(() => SendClickButtonEvent(ButtonTypes.Prev));
		}

		/// <summary>
		/// Shows the page at index, for example "2 / 3" for the second of three pages.
		/// </summary>
		public void AcceptData(List<LocalMasterData.HelpTable.Data> helpDatas, int index, Sprite sprite)
		{
			var helpData = helpDatas[index];
			titleText.text = helpData.Title;
			descriptionText.text = helpData.Description;
			pageText.text = (index + 1) + " / " + helpDatas.Count;
			helpImage.sprite = sprite;
		}

		private void SendClickButtonEvent(ButtonTypes buttonType)
		{
			if (OnClickButtonEvent != null)
			{
				OnClickButtonEvent(buttonType);
			}
		}

		protected override void OnDestroyUI()
		{
			OnClickButtonEvent = null;
			closeButton.onClick.RemoveAllListeners();
			nextButton.onClick.RemoveAllListeners();
			prevButton.onClick.RemoveAllListeners();
			base.OnDestroyUI();
		}
	}
}
