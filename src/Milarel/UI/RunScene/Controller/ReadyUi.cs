/*
 * Animated ready panel with no setup of its own that only defers teardown to its base.
 */
using UnityEngine;
using RenmeTra.UI;

namespace Milarel.UI.RunScene.Controller
{
	public class ReadyUi : AnimatorUiBase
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
