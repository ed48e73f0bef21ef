/*
 * Animated excellent-result panel with no setup of its own that only defers teardown to its base.
 */
using UnityEngine;
using RenmeTra.UI;

namespace Milarel.UI.StopwatchScene
{
	public class ExellentUi : AnimatorUiBase
	{
		protected override void OnAwakeUI()
		{
		}

		override protected void OnDestroyUI()
		{
			base.OnDestroyUI();
		}
	}
}
