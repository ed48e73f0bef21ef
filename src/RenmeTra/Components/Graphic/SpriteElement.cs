/*
 * Plain holder for a sprite with the position, tint and scale to draw it with. Each constructor
 * sets the scale to one and the color to white unless a color is given.
 */
using UnityEngine;

namespace RenmeTra.Components.Graphic
{
    /// <summary>
    /// スプライトに付与可能な情報を格納したクラス
    /// </summary>
    public class SpriteElement
    {
        public SpriteElement(Sprite sprite)
        {
            // Position keeps its default of Vector2.zero here.
            Sprite = sprite;
            SpriteColor = Color.white;
            Scale = Vector2.one;
        }

        public SpriteElement(Sprite sprite, Vector2 positonOnCanvas)
        {
            Sprite = sprite;
            Position = positonOnCanvas;
            SpriteColor = Color.white;
            Scale = Vector2.one;
        }

        public SpriteElement(Sprite sprite, Vector2 positonOnCanvas, Color spriteColor)
        {
            Sprite = sprite;
            Position = positonOnCanvas;
            SpriteColor = spriteColor;
            Scale = Vector2.one;
        }

        public Sprite Sprite{get; set;}

        public Vector2 Position { get; set; }

        public Color SpriteColor{get; set;}

        public Vector2 Scale { get; set; }
    }
}
