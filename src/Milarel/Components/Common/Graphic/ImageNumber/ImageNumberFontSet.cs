/*
 * ScriptableObject asset holding a reusable character-to-sprite table, which ImageNumber prefers
 * over its inline list.
 */
using UnityEngine;

namespace Milarel.Components.Common.Graphic.ImageNumber
{
    public class ImageNumberFontSet : ScriptableObject
    {
        [SerializeField] private ImageNumberInfo[] fontSet;

        public ImageNumberInfo[] FontSet { get { return this.fontSet; } }
    }
}
