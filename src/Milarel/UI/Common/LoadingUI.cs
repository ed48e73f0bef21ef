/*
 * Loading indicator that adds no members of its own; all of its behavior comes from
 * AnimatorUiBase.
 */
using RenmeTra.UI;

namespace Milarel.UI.Common
{
	public class LoadingUI : AnimatorUiBase
	{
	}
}
