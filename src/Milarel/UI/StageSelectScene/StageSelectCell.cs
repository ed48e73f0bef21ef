/*
 * Scroll-list cell that shows a row of stage slots from a list of CellData and relays a slot click
 * upward as OnSelectStageEvent. OnActiveCell expects its argument to be a List<CellData>; slots
 * beyond the list's count are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Milarel.Common.MilarelGameFacilitator;
using Milarel.Components.Common.Graphic.ImageNumber;
using static Milarel.LocalMasterData.RunStageTable;
using RenmeTra.UI.Components.ScrollListView;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Milarel.UI.StageSelectScene
{
	public class StageSelectCell : ScrollListViewCell
	{
		/// <summary>
		/// Bundles one stage's master data, that stage's score and the play mode settings shared by
		/// the whole list.
		/// </summary>
		public class CellData
		{
			public LocalMasterData.RunStageTable.Data masterData;
			public LocalSaveData.Data.UserScore.ScoresData scoreData;
			public PlayModeSettings playModeSettings;
		}

		public event Action<LocalMasterData.RunStageTable.Data> OnSelectStageEvent;

		[SerializeField]
		private StagePartsInStageSelectCell[] partsList;

		private void Awake()
		{
			foreach (var parts in partsList)
			{
				parts.OnClickEvent += OnClickStageParts;
			}
		}

		public override void Show()
		{
			// Shows and hides by scale instead of deactivating, so the cell's GameObject stays
			// active.
			transform.localScale = Vector3.one;
		}

		public override void Hide()
		{
			transform.localScale = Vector3.zero;
		}

		public override void OnActiveCell(object cellData)
		{
			// Throws InvalidCastException if the argument is not a List<CellData>.
			var acceptedData = (List<CellData>)cellData;

			for (int i = 0; i < partsList.Length; i++)
			{
				// Each slot is activated first and then filled or hidden. With 10 slots and 3
				// entries, slots 0 to 2 are shown and the other 7 stay active but hidden, so their
				// clicks are blocked by their content check.
				partsList[i].gameObject.SetActive(true);
				if (acceptedData.Count <= i)
				{
					partsList[i].Hide();
				}
				else
				{
					partsList[i].AcceptData(acceptedData[i]);
					partsList[i].Show();
				}
			}
		}

		public override void OnInActiveCell(object cellData)
		{
		}

		private void OnClickStageParts(LocalMasterData.RunStageTable.Data selectedStageData)
		{
			if (OnSelectStageEvent != null)
			{
				OnSelectStageEvent(selectedStageData);
			}
		}

		private void OnDestroy()
		{
			foreach (var parts in partsList)
			{
				parts.OnClickEvent -= OnClickStageParts;
			}
			// Drops outside subscribers after detaching from every slot.
			OnSelectStageEvent = null;
		}
	}
}
