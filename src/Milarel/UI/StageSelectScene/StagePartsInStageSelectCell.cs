/*
 * One stage slot in a stage-select row. It shows the course name and a cleared mark for the
 * current play mode, and reports its stage's master data when clicked. Hidden slots turn off their
 * content and make the frame fully transparent, and clicks on them are ignored.
 */
using System;
using static Milarel.Common.MilarelGameFacilitator;
using Milarel.Components.Common.Graphic.ImageNumber;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Milarel.UI.StageSelectScene
{
	public class StagePartsInStageSelectCell : MonoBehaviour, IPointerClickHandler
	{
		public event Action<LocalMasterData.RunStageTable.Data> OnClickEvent;

		[SerializeField]
		private RectTransform content;
		[SerializeField]
		private ImageNumber stageText;
		[SerializeField]
		private Image clearedImage;
		[SerializeField]
		private Image frameImage;

		/// <summary>
		/// Last data passed to AcceptData; a click on shown content reads its masterData.
		/// </summary>
		private StageSelectCell.CellData acceptedData;

		public void AcceptData(StageSelectCell.CellData cellData)
		{
			acceptedData = cellData;
			stageText.text = acceptedData.masterData.CourseName;

			// Trial and Training read separate cleared flags; any other mode hides the mark.
			if (cellData.playModeSettings.PlayMode == PlayModeSettings.PlayModes.Trial)
			{
				clearedImage.gameObject.SetActive(cellData.scoreData.ClearedInTrial);
			}
			else if (cellData.playModeSettings.PlayMode == PlayModeSettings.PlayModes.Training)
			{
				clearedImage.gameObject.SetActive(cellData.scoreData.ClearedInTraining);
			}
			else
			{
				clearedImage.gameObject.SetActive(false);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// The activeSelf check keeps hidden slots from reporting clicks.
			if (OnClickEvent != null && content.gameObject.activeSelf)
			{
				OnClickEvent(acceptedData.masterData);
			}
		}

		public void Show()
		{
			content.gameObject.SetActive(true);
			// Keeps the frame's RGB and changes only its alpha.
			frameImage.color = new Color(frameImage.color.r, frameImage.color.g, frameImage.color.b, 1);
		}

		public void Hide()
		{
			content.gameObject.SetActive(false);
			frameImage.color = new Color(frameImage.color.r, frameImage.color.g, frameImage.color.b, 0);
		}

		private void OnDestroy()
		{
			OnClickEvent = null;
		}
	}
}
