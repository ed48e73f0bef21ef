/*
 * A UI Text that also drives a child UnderLine graphic. The component is itself an IMeshModifier,
 * so each mesh rebuild passes its glyph vertices to ModifyMesh. ModifyMesh groups the glyphs into
 * one rect per text line, records the overall text corners and hands the line rects, the text
 * color and the pivot to the UnderLine. The UnderLine is found or created in Awake and OnEnable,
 * before any mesh is built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace RenmeTra.UI.Components.Text {
    public class UnderLiningText: UnityEngine.UI.Text, IMeshModifier {
        [SerializeField] private UnderLine underLine;
        private bool isUnderlining = true;
        private RectInfo calcedTextRect;

        /// <summary>
        /// Upper-left, upper-right, lower-right and lower-left corners of the laid-out text; all
        /// zeros until the first mesh rebuild.
        /// </summary>
        public Vector2[] TextCorner {
            get {
                if (calcedTextRect != null) {
                    return new[] {
                        calcedTextRect.textUpperLeft,
                        calcedTextRect.textUpperRight,
                        calcedTextRect.textBottomRight,
                        calcedTextRect.textBottomLeft
                    };
                }
                return new[]{Vector2.zero, Vector2.zero , Vector2.zero, Vector2.zero};
            }
        }
        public bool IsUnderlining {
            get {
                return isUnderlining;
            }
            // Takes effect through the UnderLine's next LateUpdate, without rebuilding the text
            // mesh.
            set {
                isUnderlining = value;
                if (underLine != null) {
                    underLine.UpdateUnderLine(isUnderlining);
                }
            }}

        protected override void Awake() {
            base.Awake();
            Initialize();
            SetVerticesDirty();
        }

        protected override void OnEnable() {
            base.OnEnable();
            Initialize();
        }

        private void Initialize() {
            if (underLine == null) {
                // Parents with worldPositionStays false so the stretch values set in
                // FindOrCreateUnderLineComponent stay in local terms.
                underLine = FindOrCreateUnderLineComponent();
                underLine.transform.SetParent(transform, false);
            }
        }

        private UnderLine FindOrCreateUnderLineComponent() {
            var underLine = GetComponentInChildren<UnderLine>();
            if (underLine == null) {
                var underLineObject = new GameObject("underLine");
                underLine = underLineObject.AddComponent<UnderLine>();
            }

            // Anchors stretched with zero offsets make the underline cover exactly this text's
            // rect.
            underLine.rectTransform.anchorMin = Vector2.zero;
            underLine.rectTransform.anchorMax = Vector2.one;
            underLine.rectTransform.anchoredPosition = Vector2.zero;
            underLine.rectTransform.sizeDelta = Vector2.zero;
            return underLine;
        }

        public void ModifyMesh(Mesh mesh) {
        }

        public void ModifyMesh(VertexHelper verts) {
            // Skips the glyph scan while the text is disabled.
            if (!IsActive()) {
                return;
            }

            var stream = new List<UIVertex>();
            verts.GetUIVertexStream(stream);
            // Rich text can mix glyph sizes on one line, so it uses the builder that measures line
            // height from the glyphs.
            calcedTextRect = supportRichText ? BuildLineRectForRichText(stream) : BuildLineRect(stream);

            if (underLine != null) {
                // Both values scale with the font size: fontSize 40 gives a 4-unit line placed 5
                // units below the text.
                float lineHeight = fontSize / 10f;
                float lineSpacing = fontSize / 8f;
                underLine.AcceptLineRect(calcedTextRect.lines, lineHeight, lineSpacing, color,
                    rectTransform.pivot);
                underLine.UpdateUnderLine(isUnderlining);
            }
        }

        /// <summary>
        /// リッチテキストをサポートしない場合の線矩形生成
        /// </summary>
        /// <param name="vertexList"></param>
        /// <returns></returns>
        private RectInfo BuildLineRect(IList<UIVertex> vertexList) {
            var result = new RectInfo();

            var list = new List<Rect>();
            // A new line starts when a glyph's bottom-left y differs by more than half the font
            // size: with fontSize 40, y -10 followed by y -55 differs by 45 > 20.
            float threshold = fontSize / 2f;

            var cornerPosition = new Vector2[]{Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero};
            // Text emits 6 vertices per glyph; the code reads i as upper-left, i+1 as upper-right,
            // i+2 as lower-right and i+4 as lower-left. An empty stream skips the loop and yields
            // no lines and zero corners.
            for (int i = 0, count = vertexList.Count; i < count; i += 6) {
                var rect = list.Count < 1 ? new Rect() : list[list.Count - 1];

                // Compares with the previous glyph's bottom-left, so a wrap is found from glyph to
                // glyph.
                if (i == 0 || Math.Abs(vertexList[i - 6 + 4].position.y - vertexList[i + 4].position.y) > threshold) {
                    rect = new Rect();
                    list.Add(rect);
                    rect.x = vertexList[i + 4].position.x;
                    rect.y = vertexList[i + 4].position.y;
                    if (i == 0) {
                        // The first glyph seeds the corners so the starting zeros do not enter the
                        // min and max below.
                        cornerPosition[0] = vertexList[i].position;
                        cornerPosition[1] = vertexList[i + 1].position;
                        cornerPosition[2] = vertexList[i + 2].position;
                        cornerPosition[3] = vertexList[i + 4].position;
                    }
                }

                rect.height = fontSize;
                // Line width runs from the line's first glyph to the right edge of the latest
                // glyph.
                rect.width = vertexList[i + 1].position.x -rect.x;
                rect.y = Mathf.Min(rect.y, vertexList[i + 4].position.y);
                // Rect is a struct, so the edited copy must be written back into the list.
                list[list.Count - 1] = rect;
                cornerPosition[0].x = Math.Min(cornerPosition[0].x, vertexList[i].position.x);
                cornerPosition[0].y = Math.Max(cornerPosition[0].y, vertexList[i].position.y);
                cornerPosition[1].x = Math.Max(cornerPosition[1].x, vertexList[i + 1].position.x);
                cornerPosition[1].y = Math.Max(cornerPosition[1].y, vertexList[i + 1].position.y);
                cornerPosition[2].x = Math.Max(cornerPosition[2].x, vertexList[i + 2].position.x);
                cornerPosition[2].y = Math.Min(cornerPosition[2].y, vertexList[i + 2].position.y);
                cornerPosition[3].x = Math.Min(cornerPosition[3].x, vertexList[i + 4].position.x);
                cornerPosition[3].y = Math.Min(cornerPosition[3].y, vertexList[i + 4].position.y);
            }

            result.textUpperLeft = cornerPosition[0];
            result.textUpperRight = cornerPosition[1];
            result.textBottomRight = cornerPosition[2];
            result.textBottomLeft = cornerPosition[3];
            result.lines = list;

            return result;
        }

        /// <summary>
        /// リッチテキストをサポートする場合の線矩形生成
        /// </summary>
        /// <param name="vertexList"></param>
        /// <returns></returns>
        private RectInfo BuildLineRectForRichText(IList<UIVertex> vertexList) {
            var result = new RectInfo();

            var list = new List<Rect>();
            float threshold = fontSize / 2f;

            var cornerPosition = new Vector2[]{Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero};
            for (int i = 0, count = vertexList.Count; i < count; i += 6) {
                var rect = list.Count < 1 ? new Rect() : list[list.Count - 1];

                // Compares with the current line's lowest y rather than the previous glyph, so
                // mixed sizes on one line do not split it.
                if (i == 0 || Math.Abs(rect.y - vertexList[i + 4].position.y) > threshold) {
                    rect = new Rect();
                    list.Add(rect);
                    rect.x = vertexList[i + 4].position.x;
                    rect.y = vertexList[i + 4].position.y;
                    if (i == 0) {
                        cornerPosition[0] = vertexList[i].position;
                        cornerPosition[1] = vertexList[i + 1].position;
                        cornerPosition[2] = vertexList[i + 2].position;
                        cornerPosition[3] = vertexList[i + 4].position;
                    }
                }

                float rectHeight = vertexList[i + 1].position.y - vertexList[i + 2].position.y;
                // Line height is the tallest glyph so far (top-right y minus bottom-right y), not
                // the font size.
                rect.height = rect.height < rectHeight ? rectHeight : rect.height;
                rect.width = vertexList[i + 1].position.x - rect.x;
                rect.y = Mathf.Min(rect.y, vertexList[i + 4].position.y);
                list[list.Count - 1] = rect;
                cornerPosition[0].x = Math.Min(cornerPosition[0].x, vertexList[i].position.x);
                cornerPosition[0].y = Math.Max(cornerPosition[0].y, vertexList[i].position.y);
                cornerPosition[1].x = Math.Max(cornerPosition[1].x, vertexList[i + 1].position.x);
                cornerPosition[1].y = Math.Max(cornerPosition[1].y, vertexList[i + 1].position.y);
                cornerPosition[2].x = Math.Max(cornerPosition[2].x, vertexList[i + 2].position.x);
                cornerPosition[2].y = Math.Min(cornerPosition[2].y, vertexList[i + 2].position.y);
                cornerPosition[3].x = Math.Min(cornerPosition[3].x, vertexList[i + 4].position.x);
                cornerPosition[3].y = Math.Min(cornerPosition[3].y, vertexList[i + 4].position.y);
            }

            result.textUpperLeft = cornerPosition[0];
            result.textUpperRight = cornerPosition[1];
            result.textBottomRight = cornerPosition[2];
            result.textBottomLeft = cornerPosition[3];
            result.lines = list;

            return result;
        }
        
        /// <summary>
        /// Result of one glyph scan: a rect per text line plus the four outer corners.
        /// </summary>
        private class RectInfo {
            public List<Rect> lines;
            public Vector2 textUpperLeft;
            public Vector2 textUpperRight;
            public Vector2 textBottomLeft;
            public Vector2 textBottomRight;
        }
    }
}
