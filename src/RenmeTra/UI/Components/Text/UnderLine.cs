/*
 * Draws underline quads as a maskable UI graphic. Line rects are converted to quads once in
 * AcceptLineRect. UpdateUnderLine only records visibility; the mesh is rebuilt in the next
 * LateUpdate, where OnPopulateMesh emits the stored quads or nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace RenmeTra.UI.Components.Text {
    public class UnderLine : MaskableGraphic {
        private bool isShowing;
        private bool isUpdateLine;
        private readonly List<UIVertex[]> acceptedLineRects = new List<UIVertex[]>();
        
        protected override void Awake() {
            base.Awake();
            // The underline is drawn over its text, so it is kept out of raycasts.
            raycastTarget = false;
        }

        public void AcceptLineRect(List<Rect> lineRects, float lineHeight, float lineSpacing, Color lineColor, Vector2 underLineTextPivot) {
            // Replaces, rather than appends to, the previous set of lines.
            acceptedLineRects.Clear();
            lineRects.ForEach(rect => acceptedLineRects.Add(CreateUnderLine(rect, lineHeight, lineSpacing, lineColor, underLineTextPivot)));
        }

        public void UpdateUnderLine(bool isShow) {
            isShowing = isShow;
            isUpdateLine = true;
        }

        /// <summary>
        /// Batches several UpdateUnderLine calls in one frame into a single mesh rebuild.
        /// </summary>
        private void LateUpdate() {
            if (isUpdateLine) {
                isUpdateLine = false;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// AnchorとPivotも含めた座標計算
        /// </summary>
        private UIVertex[] CreateUnderLine(Rect rect, float lineHeight, float lineSpacing, Color lineColor, Vector2 underLineTextPivot) {
            var vertex1 = UIVertex.simpleVert;
            // The quad's bottom edge lies lineSpacing below rect.y and its top edge lineHeight
            // above that bottom; with fontSize 40 the line is 4 thick and its bottom sits 5 below
            // the text's bottom.
            vertex1.position = new Vector3(CoordinateX(rect.x, underLineTextPivot.x), CoordinateY(rect.y - lineSpacing, underLineTextPivot.y));
            vertex1.color = lineColor;
            
            var vertex2 = UIVertex.simpleVert;
            vertex2.position = new Vector3(CoordinateX(rect.x + rect.width, underLineTextPivot.x), CoordinateY(rect.y - lineSpacing, underLineTextPivot.y));
            vertex2.color = lineColor;
            
            var vertex3 = UIVertex.simpleVert;
            vertex3.position = new Vector3(CoordinateX(rect.x + rect.width, underLineTextPivot.x), CoordinateY(rect.y + lineHeight - lineSpacing, underLineTextPivot.y));
            vertex3.color = lineColor;

            var vertex4 = UIVertex.simpleVert;
            vertex4.position = new Vector3(CoordinateX(rect.x, underLineTextPivot.x), CoordinateY(rect.y + lineHeight - lineSpacing, underLineTextPivot.y));
            vertex4.color = lineColor;

            return new []{vertex1, vertex2, vertex3, vertex4};
        }

        /// <summary>
        /// Shifts by (pivot - 0.5) times this rect's size: width 200 and pivot 0 give x - 100,
        /// while pivot 0.5 leaves x unchanged.
        /// </summary>
        private float CoordinateX(float x, float pivotX) => x + rectTransform.rect.width * (0.5f - (1f - pivotX));
        private float CoordinateY(float y, float pivotY) => y + rectTransform.rect.height * (0.5f - (1f - pivotY));

        protected override void OnPopulateMesh(VertexHelper vertexHelper) {
            // The mesh is cleared even when hidden, so hiding erases the lines while the stored
            // quads remain for the next show.
            vertexHelper.Clear();

            if (isShowing) {
                foreach (var rectVertex in acceptedLineRects) {
                    vertexHelper.AddUIVertexQuad(rectVertex);
                }
            }
        }
    }
}
