/*
 * Extension that widens a Vector2Int to a Vector3Int, keeping x and y and setting z to 0.
 */
using UnityEngine;
using Milarel.Common.ClassExtension;

namespace Milarel.Common.ClassExtension
{
    public static class Vector2IntExtension
    {
        public static Vector3Int ToVecter3Int(this Vector2Int vector2Int)
        {
            return new Vector3Int(vector2Int.x, vector2Int.y, 0);
        }
    }
}
