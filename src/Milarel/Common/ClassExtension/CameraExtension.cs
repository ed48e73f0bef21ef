/*
 * Extension methods that map screen corners to world space: (0, Screen.height) is the upper-left
 * corner and (Screen.width, 0) the lower-right, both at depth zero.
 */
using UnityEngine;
using Milarel.Common.ClassExtension;

namespace Milarel.Common.ClassExtension
{
	public static class CameraExtension
	{
		public static Vector3 ScreenUpperLeftEdgePointToWorldPoint(this Camera camera)
		{
			return camera.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));
		}

		public static Vector3 ScreenLowerRightEdgePointToWorldPoint( this Camera camera )
		{
			return camera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));
		}
	}
}
