/*
 * Detail panel for one stage. It shows a scaled live preview of the stage with the player at its
 * start point, plus the course name, best time, death count and a cleared mark for the current
 * play mode. AcceptStageObject reparents the given stage under the locator, scales it so its
 * left-to-right extent fills the locator's width, and moves it onto the UI layer. It then aligns
 * the stage's left end and camera bottom with the locator's bottom-left corner. The panel owns
 * that stage and destroys it when another stage arrives or the UI is destroyed.
 */
using System;
using System.Globalization;
using Milarel.Components.Common.Graphic.ImageNumber;
using static Milarel.LocalMasterData.RunStageTable;
using Run.Components.Run.Player;
using Run.Components.Run.Stage;
using UnityEngine;
using RenmeTra.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Milarel.UI.StageSelectScene
{
	public class StageDetailUi : AnimatorUiBase
	{
		public enum ButtonTypes
		{
			Back,
			Play,
		}
		public event Action<ButtonTypes> OnClickButtonEvent;

		[SerializeField]
		private Button backButton;
		[SerializeField]
		private Button playButton;
		[SerializeField]
		private ImageNumber courseImageNumber;
		[SerializeField]
		private ImageNumber bestTimeImageNumber;
		[SerializeField]
		private ImageNumber deadCountIMageNumber;
		[SerializeField]
		private RectTransform stageLocatorRect;
		[SerializeField]
		private RectTransform stageLocator;
		[SerializeField]
		private Image clearedImage;

		/// <summary>
		/// Stage instance currently shown; DisposeStage destroys it and sets this back to null.
		/// </summary>
		RunStage acceptedRunStage;

		protected override void OnAwakeUI()
		{
			backButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Back);
				}
			});

			playButton.onClick.AddListener(() =>
			{
				if (OnClickButtonEvent != null)
				{
					OnClickButtonEvent(ButtonTypes.Play);
				}
			});
		}

		public void AcceptStageObject(RunStage stageObject, RunPlayer player)
		{
			// Destroys any earlier preview first, so only one stage sits under the locator.
			DisposeStage();

			acceptedRunStage = stageObject;
			acceptedRunStage.transform.SetParent(stageLocator.transform, false);
			acceptedRunStage.transform.localPosition = Vector3.zero;

			var worldCorners = new Vector3[4];
			// Unity fills the corners in the order bottom-left, top-left, top-right, bottom-right,
			// so [3].x - [0].x is the locator's world width.
			stageLocator.GetWorldCorners(worldCorners);

			var defaultStageWorldWidth = worldCorners[3].x - worldCorners[0].x;
			var defaultStageLocalWidth = acceptedRunStage.StageRightEndPosition - acceptedRunStage.StageLeftEndPosition;
			// For example, a locator 8 world units wide and stage ends at -10 and 30 give a
			// uniform scale of 0.2.
			var ajustedStageScale = defaultStageWorldWidth / defaultStageLocalWidth;
			acceptedRunStage.transform.localScale = new Vector3(ajustedStageScale, ajustedStageScale, ajustedStageScale);

			var uiLayerId = LayerMask.NameToLayer("UI");
			// ChangeLayer recurses, so every descendant of the stage also moves to the UI layer.
			ChangeLayer(uiLayerId, acceptedRunStage.gameObject);

			// Shifts the stage so its left end lands on the locator's left edge and its camera
			// bottom on the bottom edge, treating both values as world positions after the scaling
			// above.
			acceptedRunStage.transform.position = new Vector3(
				acceptedRunStage.transform.position.x - (acceptedRunStage.StageLeftEndPosition - worldCorners[0].x),
				acceptedRunStage.transform.position.y - (acceptedRunStage.CameraBottomPosition - worldCorners[0].y),
				acceptedRunStage.transform.position.z);

			// Called after scaling and moving, so it sees the final lossy scale.
			acceptedRunStage.UpdateShadowByLossyScale();

			ChangeLayer(uiLayerId, player.gameObject);
			player.Enabled = false;
			// Parenting with worldPositionStays false keeps the player's local transform, so it
			// inherits the stage's scale. As a child of the stage, the player is destroyed along
			// with it in DisposeStage.
			player.transform.SetParent(acceptedRunStage.PlayerBeginLocator, false);
			player.Rigidbody.simulated = false;
			player.Idle();
			player.TurnToRight();
		}

		private void ChangeLayer(int layerId, GameObject target)
		{
			target.layer = layerId;
			foreach (Transform child in target.transform)
			{
				ChangeLayer(layerId, child.gameObject);
			}
		}

		public void AcceptDatas(LocalMasterData.RunStageTable.Data stageMasterData, LocalSaveData.Data.UserScore.ScoresData scoreData, Milarel.Common.MilarelGameFacilitator.PlayModeSettings.PlayModes playMode)
		{
			courseImageNumber.text = stageMasterData.CourseName;

			// Caps for display: times above 9999.99 show as "9999.99" and counts above 9999 show
			// as ":9999".
			const float bestTimeMax = 9999.99f;
			const int deadCountMax = 9999;
			if (playMode == Milarel.Common.MilarelGameFacilitator.PlayModeSettings.PlayModes.Trial)
			{
				// A best time of zero means there is no record and shows "-". A time of 12.3 shows
				// "12.30".
				if (Math.Abs(scoreData.BestTimeInTrial) < float.Epsilon)
				{
					bestTimeImageNumber.text = "-";
				}
				else
				{
					bestTimeImageNumber.text = scoreData.BestTimeInTrial > bestTimeMax ? bestTimeMax.ToString(CultureInfo.InvariantCulture) : scoreData.BestTimeInTrial.ToString("n2", CultureInfo.InvariantCulture);
				}

				deadCountIMageNumber.text = scoreData.DeadCountInTrial > deadCountMax ? ":" + deadCountMax : ":" + scoreData.DeadCountInTrial;
				clearedImage.gameObject.SetActive(scoreData.ClearedInTrial);
			}
			else if (playMode == Milarel.Common.MilarelGameFacilitator.PlayModeSettings.PlayModes.Training)
			{
				if (Math.Abs(scoreData.BestTimeInTraining) < float.Epsilon)
				{
					bestTimeImageNumber.text = "-";
				}
				else
				{
					bestTimeImageNumber.text = scoreData.BestTimeInTraining > bestTimeMax ? bestTimeMax.ToString(CultureInfo.InvariantCulture) : scoreData.BestTimeInTraining.ToString("n2", CultureInfo.InvariantCulture);
				}

				deadCountIMageNumber.text = scoreData.DeadCountInTraining > deadCountMax ? ":" + deadCountMax : ":" + scoreData.DeadCountInTraining;
				clearedImage.gameObject.SetActive(scoreData.ClearedInTraining);
			}
			else
			{
				bestTimeImageNumber.text = string.Empty;
				deadCountIMageNumber.text = string.Empty;
				clearedImage.gameObject.SetActive(false);
			}
		}

		public void DisposeStage()
		{
			if (acceptedRunStage != null)
			{
				Destroy(acceptedRunStage.gameObject);
				acceptedRunStage = null;
			}
		}

		private void OnClickBack()
		{
		}


		override protected void OnDestroyUI()
		{
			// The preview stage is disposed before listeners are removed and the base teardown
			// runs.
			DisposeStage();
			backButton.onClick.RemoveAllListeners();
			playButton.onClick.RemoveAllListeners();
			base.OnDestroyUI();
		}
	}
}
