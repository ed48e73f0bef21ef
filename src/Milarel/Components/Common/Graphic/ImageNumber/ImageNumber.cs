/*
 * A UI Graphic that draws a string, usually digits, as sprites cut from one atlas texture instead
 * of a font. Setting text, directly or through AcceptValue, runs Build. Build looks up each
 * character's sprite, lays the found glyphs left to right with numberSpacing between them, records
 * the total size and marks the vertices dirty. UGUI later calls OnPopulateMesh, which adds one
 * quad per glyph, shifted for the chosen alignment, with UVs taken from the sprite's pixel rect
 * divided by the atlas size. mainTexture returns atlasTexture, so every sprite has to come from
 * that texture for its UVs to be right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.Components.Common.Graphic.ImageNumber
{
    public class ImageNumber : MaskableGraphic
    {
        [Serializable]
        public class ImageInfo
        {
            public Sprite sprite;
            public Rect rect;
        }

        [SerializeField] private float numberSpacing;
        [SerializeField] private TextAnchor alignment;
        [SerializeField] private Texture atlasTexture;
        [SerializeField] private ImageNumberInfo[] spriteInfos;
        [SerializeField] private ImageNumberFontSet imageNumberFontSet;
        [SerializeField] private string acceptedText = string.Empty;
        /// <summary>
        /// Glyph layout from the last Build, in pixels, with the origin at the bottom-left of the
        /// string; it is serialized but hidden in the inspector.
        /// </summary>
        [HideInInspector][SerializeField] private List<ImageInfo> images = new List<ImageInfo>();

        /// <summary>
        /// An assigned font set asset takes precedence over the inline spriteInfos array.
        /// </summary>
        private ImageNumberInfo[] ImageNumberInfo { get { return this.imageNumberFontSet != null ? this.imageNumberFontSet.FontSet : this.spriteInfos; } }
        /// <summary>
        /// Width and height of the whole laid-out string from the last Build, used to align it
        /// inside the rect.
        /// </summary>
        private Vector2 widthAndHeight;
        /// <summary>
        /// Offset added to every glyph so the string sits at the alignment anchor, in coordinates
        /// centred on the rect.
        /// </summary>
        private Vector2 adjustmentPosition;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Rebuilding on enable lets a serialized text show without being set again.
            Build();
        }

        public string text
        {
            get { return acceptedText; }
            set
            {
                acceptedText = value;

                Build();
            }
        }

        public void AcceptValue(int value)
        {
            // "D" adds no padding, and a negative value keeps its '-' character, which is drawn
            // only if the glyph table has a sprite for it.
            AcceptValue(value.ToString("D"));
        }

        public void AcceptValue(string value)
        {
            text = value;
        }

        public void AcceptColor(Color color)
        {
            // DrawSprite copies color into every vertex, so the new tint shows when the mesh is
            // next rebuilt.
            this.color = color;
        }

        private void Build()
        {
            this.images.Clear();
            char[] charArray = acceptedText.ToCharArray();
            ImageInfo beforeImageInfo = null;
            widthAndHeight = Vector2.zero;
            for (int i = 0; i < charArray.Length; ++i)
            {
                var imageInfo = new ImageInfo() { sprite = GetSpriteByValue(charArray[i]) };

                // A character with no glyph is skipped and takes no space: with no sprite for 'a',
                // "1a2" lays out like "12".
                if (imageInfo.sprite == null)
                    continue;

                // The first character that has a glyph starts at the origin.
                if (beforeImageInfo == null)
                {
                    imageInfo.rect.x = 0;
                    imageInfo.rect.y = 0;
                    imageInfo.rect.width = imageInfo.sprite.rect.width;
                    imageInfo.rect.height = imageInfo.sprite.rect.height;
                    widthAndHeight.x = imageInfo.rect.x + imageInfo.rect.width;
                    widthAndHeight.y = imageInfo.rect.y + imageInfo.rect.height;
                }
                else if (beforeImageInfo != null)
                {
                    // Example: a first glyph 20 wide with numberSpacing 2 puts the second glyph at
                    // x = 0 + 20 + 2 = 22, and a second glyph also 20 wide makes the string 42
                    // wide.
                    imageInfo.rect.x = beforeImageInfo.rect.x + beforeImageInfo.rect.width + numberSpacing;
                    imageInfo.rect.y = 0;
                    imageInfo.rect.width = imageInfo.sprite.rect.width;
                    imageInfo.rect.height = imageInfo.sprite.rect.height;
                    // Max keeps the tallest glyph's height, because glyphs of different sizes all
                    // share y = 0.
                    widthAndHeight.x = Math.Max(widthAndHeight.x, imageInfo.rect.x + imageInfo.rect.width);
                    widthAndHeight.y = Math.Max(widthAndHeight.y, imageInfo.rect.y + imageInfo.rect.height);
                }

                beforeImageInfo = imageInfo;
                this.images.Add(imageInfo);
            }

            // The mesh is not rebuilt here; marking the vertices dirty makes UGUI call
            // OnPopulateMesh on its next update.
            this.SetVerticesDirty();
        }

        /// <summary>
        /// Works in coordinates centred on the rect. Left alignment starts the string at -width/2,
        /// Center centres it on half its own width, and Right ends it at +width/2. Upper and Lower
        /// do the same vertically. Example: a rect 100 wide and a string 42 wide with MiddleRight
        /// give x = 50 - 42 = 8, so the glyphs span 8 to 50.
        /// </summary>
        private void CalcAdjustmentPosition(Vector2 widthAndHeight)
        {
            this.adjustmentPosition = Vector2.zero;
            // TextAnchor has exactly these nine values, so every alignment sets both axes.
            switch (alignment)
            {
                case TextAnchor.UpperLeft:
                    this.adjustmentPosition.x = -this.rectTransform.rect.width / 2f;
                    this.adjustmentPosition.y = (this.rectTransform.rect.height / 2f) - widthAndHeight.y;
                    break;
                case TextAnchor.UpperCenter:
                    this.adjustmentPosition.x = -widthAndHeight.x / 2f;
                    this.adjustmentPosition.y = (this.rectTransform.rect.height / 2f) - widthAndHeight.y;
                    break;
                case TextAnchor.UpperRight:
                    this.adjustmentPosition.x = this.rectTransform.rect.width / 2f - widthAndHeight.x;
                    this.adjustmentPosition.y = (this.rectTransform.rect.height / 2f) - widthAndHeight.y;
                    break;
                case TextAnchor.MiddleLeft:
                    this.adjustmentPosition.x = -this.rectTransform.rect.width / 2f;
                    this.adjustmentPosition.y = -widthAndHeight.y / 2f;
                    break;
                case TextAnchor.MiddleCenter:
                    this.adjustmentPosition.x = -widthAndHeight.x / 2f;
                    this.adjustmentPosition.y = -widthAndHeight.y / 2f;
                    break;
                case TextAnchor.MiddleRight:
                    this.adjustmentPosition.x = this.rectTransform.rect.width / 2f - widthAndHeight.x;
                    this.adjustmentPosition.y = -widthAndHeight.y / 2f;
                    break;
                case TextAnchor.LowerLeft:
                    this.adjustmentPosition.x = -this.rectTransform.rect.width / 2f;
                    this.adjustmentPosition.y = -this.rectTransform.rect.height / 2f;
                    break;
                case TextAnchor.LowerCenter:
                    this.adjustmentPosition.x = -widthAndHeight.x / 2f;
                    this.adjustmentPosition.y = -this.rectTransform.rect.height / 2f;
                    break;
                case TextAnchor.LowerRight:
                    this.adjustmentPosition.x = this.rectTransform.rect.width / 2f - widthAndHeight.x;
                    this.adjustmentPosition.y = -this.rectTransform.rect.height / 2f;
                    break;
            }
        }

        private Sprite GetSpriteByValue(char character)
        {
            // For duplicate characters the first table entry wins; a null table from the asset or
            // the inline field would make FirstOrDefault throw.
            ImageNumberInfo imageNumberInfo = this.ImageNumberInfo.FirstOrDefault(info => info.Character == character);
            return imageNumberInfo != null ? imageNumberInfo.Sprite : null;
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            ModifyMesh(vertexHelper);
        }

        public void ModifyMesh(VertexHelper vertexHelper)
        {
            // An inactive graphic returns before clearing and adds no quads.
            if (!this.IsActive())
                return;

            vertexHelper.Clear();
            Vector2 sizeWH = Vector2.zero;
            for (int i = 0; i < images.Count; ++i)
            {
                var chInfo = images[i];
                if (i == 0)
                {
                    sizeWH.x = chInfo.rect.x + chInfo.rect.width;
                    sizeWH.y = chInfo.rect.y + chInfo.rect.height;
                }
                else
                {
                    sizeWH.x = Math.Max(sizeWH.x, chInfo.rect.x + chInfo.rect.width);
                    sizeWH.y = Math.Max(sizeWH.y, chInfo.rect.y + chInfo.rect.height);
                }
                if (chInfo.sprite != null)
                {
                    vertexHelper.AddUIVertexQuad(DrawSprite(chInfo));
                }
            }
        }

        public override Texture mainTexture
        {
            get { return atlasTexture; }
        }

        UIVertex[] DrawSprite(ImageInfo imageInfo)
        {
            // Recomputed at mesh time from the current rect size, so resizing the RectTransform
            // moves the glyphs without running Build again.
            CalcAdjustmentPosition(widthAndHeight);

            var vert1 = UIVertex.simpleVert;
            vert1.position = new Vector3(CoordinateX(imageInfo.rect.x + adjustmentPosition.x),
                                            CoordinateY(imageInfo.rect.y + imageInfo.rect.height + adjustmentPosition.y),
                                            0);
            // Sprite rects are in atlas pixels, so dividing by the atlas size gives UVs from 0 to
            // 1: a sprite at x 64 and 32 wide in a 256-wide atlas spans u 0.25 to 0.375.
            vert1.uv0 = new Vector2(imageInfo.sprite.rect.x / atlasTexture.width,
                (imageInfo.sprite.rect.y + imageInfo.sprite.rect.height) / atlasTexture.height);
            vert1.color = color;

            var vert2 = UIVertex.simpleVert;
            vert2.position = new Vector3(CoordinateX(imageInfo.rect.x + imageInfo.rect.width + adjustmentPosition.x),
                                            CoordinateY(imageInfo.rect.y + imageInfo.rect.height + adjustmentPosition.y),
                                            0);
            vert2.uv0 = new Vector2((imageInfo.sprite.rect.x + imageInfo.sprite.rect.width) / atlasTexture.width,
                                            (imageInfo.sprite.rect.y + imageInfo.sprite.rect.height) / atlasTexture.height);
            vert2.color = color;

            var vert3 = UIVertex.simpleVert;
            vert3.position = new Vector3(CoordinateX(imageInfo.rect.x + adjustmentPosition.x),
                                            CoordinateY(imageInfo.rect.y + adjustmentPosition.y),
                                            0);
            vert3.uv0 = new Vector2(imageInfo.sprite.rect.x / atlasTexture.width,
                                            imageInfo.sprite.rect.y / atlasTexture.height);
            vert3.color = color;

            var vert4 = UIVertex.simpleVert;
            vert4.position = new Vector3(CoordinateX(imageInfo.rect.x + imageInfo.rect.width + adjustmentPosition.x),
                                            CoordinateY(imageInfo.rect.y + adjustmentPosition.y),
                                            0);
            vert4.uv0 = new Vector2((imageInfo.sprite.rect.x + imageInfo.sprite.rect.width) / atlasTexture.width,
                                            imageInfo.sprite.rect.y / atlasTexture.height);
            vert4.color = color;

            // Vertices go bottom-left, bottom-right, top-right, top-left, the winding order in
            // which AddUIVertexQuad expects a quad's corners.
            return new UIVertex[] { vert3, vert4, vert2, vert1 };
        }

        private float CoordinateX(float x)
        {
            // Converts from rect-centred coordinates to the pivot-relative local space the mesh
            // uses: with width 100 and pivot x 0 this adds 50, and with pivot 0.5 it adds nothing.
            return x + rectTransform.rect.width * (0.5f - rectTransform.pivot.x);
        }

        private float CoordinateY(float y)
        {
            return y + rectTransform.rect.height * (0.5f - rectTransform.pivot.y);
        }
    }

    [Serializable]
    public class ImageNumberInfo
    {
        public char Character;
        public Sprite Sprite;
    }
}
