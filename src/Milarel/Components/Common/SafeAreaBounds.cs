/*
 * Clamps this RectTransform's anchors into the device safe area once, in Awake; later rotation or
 * resolution changes are not applied again. Screen.safeArea is in pixels, so its corners are
 * divided by the screen size to get normalized anchor values.
 */
using UnityEngine;

namespace Milarel.Components.Common
{
    public class SafeAreaBounds : MonoBehaviour
    {
        RectTransform target;

        void Awake()
        {
            target = GetComponent<RectTransform>();
            ApplySafeArea();
        }

        void ApplySafeArea()
        {
            var safeArea = Screen.safeArea;

            var anchorMin = safeArea.position;
            var anchorMax = safeArea.position + safeArea.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            // Clamping leaves anchors already inside the safe area unchanged: full-screen anchors
            // of 0 to 1, with a safe area starting at y 0.05, become 0.05 to 1.
            target.anchorMin = new Vector2(Mathf.Clamp(target.anchorMin.x, anchorMin.x, anchorMax.x),
                                           Mathf.Clamp(target.anchorMin.y, anchorMin.y, anchorMax.y));
            target.anchorMax = new Vector2(Mathf.Clamp(target.anchorMax.x, anchorMin.x, anchorMax.x),
                                           Mathf.Clamp(target.anchorMax.y, anchorMin.y, anchorMax.y));
        }
    }
}
