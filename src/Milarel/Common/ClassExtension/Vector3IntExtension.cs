/*
 * Extension that narrows a Vector3Int to a Vector2Int by dropping z and keeping x and y.
 */
using UnityEngine;
using Milarel.Common.ClassExtension;

namespace Milarel.Common.ClassExtension
{
    public static class Vector3IntExtension
    {
        public static Vector2Int ToVecter2Int(this Vector3Int vector3Int)
        {
            return new Vector2Int(vector3Int.x, vector3Int.y);
        }
    }
}
