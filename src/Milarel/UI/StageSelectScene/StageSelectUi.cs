/*
 * Stage select screen that splits the stage list into rows of up to ten CellData entries and hands
 * them to the scroll list view. It also reports back button clicks through OnClickBackEvent.
 */
using System;
using System.Collections.Generic;
using Milarel.Components.Common.ScrollListView;
using static Milarel.LocalMasterData.RunStageTable;
using UnityEngine;
using RenmeTra.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Milarel.UI.StageSelectScene
{
	public class StageSelectUi : AnimatorUiBase
	{
		public event Action OnClickBackEvent;

		[SerializeField]
		private Button backButton;
		[SerializeField]
		private RunScrollListView scrollListView;

		protected override void OnAwakeUI()
		{
			backButton.onClick.AddListener(OnClickBack);

		}

		public RunScrollListView ScrollListView
		{
			get
			{
				return scrollListView;
			}
		}

		public void AcceptStageData(List<LocalMasterData.RunStageTable.Data> stageMasterDatas, LocalSaveData.Data.UserScore userScore, Milarel.Common.MilarelGameFacilitator.PlayModeSettings playModeSettings)
		{
			// Maximum number of stages per row.
			const int loopCount = 10;
			int countOfIteration = 0;
			List<List<StageSelectCell.CellData>> cellDataSources = new List<List<StageSelectCell.CellData>>();
			List<StageSelectCell.CellData> currentDataSources = new List<StageSelectCell.CellData>();
			for (int i = 0; i < stageMasterDatas.Count; i++)
			{
				countOfIteration++;
				var data = new StageSelectCell.CellData();
				data.masterData = stageMasterDatas[i];
				// Each entry gets its own score, looked up by RunStageId, while all entries share
				// the same settings object.
				data.scoreData = userScore.FindScore(data.masterData.RunStageId);
				data.playModeSettings = playModeSettings;
				currentDataSources.Add(data);
				// Closes a row when it is full or the last stage is reached. For example, 23
				// stages give rows of 10, 10 and 3, and an empty list gives no rows.
				if (countOfIteration >= loopCount || i >= stageMasterDatas.Count - 1)
				{
					cellDataSources.Add(currentDataSources);
					currentDataSources = new List<StageSelectCell.CellData>();
					countOfIteration = 0;
				}
			}

			// The view is initialized before the rows are handed over.
			scrollListView.Initialize(true);
			scrollListView.AcceptCellData(cellDataSources);
		}

		private void OnClickBack()
		{
			if (OnClickBackEvent != null)
			{
				OnClickBackEvent();
			}
		}

		override protected void OnDestroyUI()
		{
			backButton.onClick.RemoveAllListeners();
			base.OnDestroyUI();
		}
	}
}
