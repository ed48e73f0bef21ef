/*
 * Mesh effect that blends each UI vertex's color toward gradientColor along a direction set by
 * gradientAngle. Each vertex is projected onto the unit vector for that angle. The lowest
 * projection keeps its own color, the highest becomes gradientColor, and the rest blend linearly
 * between them. At the default of 270 degrees the vector points down, so the bottom edge is fully
 * gradientColor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.Components.Common
{
    /// <summary>
    /// グラデーション機能
    /// </summary>
    public class UIVertexColorGradation : BaseMeshEffect
    {
        [SerializeField] Color32 gradientColor = Color.white;
        [SerializeField, Range(0f, 360)] float gradientAngle = 270;

        public override void ModifyMesh (VertexHelper vertexHelper)
        {
            var vertices = new List<UIVertex> ();
            vertexHelper.GetUIVertexStream (vertices);

            var maxV = float.MinValue;
            var minV = float.MaxValue;

            // At 0 degrees the vector is (1, 0): the gradient runs left to right and the right
            // edge is fully gradientColor.
            var unitVector = new Vector2 (Mathf.Cos (Mathf.Deg2Rad * this.gradientAngle), Mathf.Sin (Mathf.Deg2Rad * this.gradientAngle));
            foreach (UIVertex uiVertex in vertices) {
                var v = (uiVertex.position.x * unitVector.x) + (uiVertex.position.y * unitVector.y);
                maxV = Mathf.Max (v, maxV);
                minV = Mathf.Min (v, minV);
            }

            //これ以上分割したら 0/0 されるので
            if (Math.Abs (maxV - minV) < float.Epsilon) {
                // A mesh that is flat along the gradient direction, such as a single point, is
                // left untouched.
                return;
            }

            var count = vertices.Count;
            for (int i = 0; i < count; i++) {
                UIVertex vertex = vertices [i];
                var v = (vertex.position.x * unitVector.x) + (vertex.position.y * unitVector.y);
                // Example: with projections from -50 to 50, a vertex at 0 gets k = 0.5, halfway
                // between its own color and gradientColor.
                var k = Mathf.InverseLerp (minV, maxV, v);
                vertex.color = Color32.Lerp (vertex.color, gradientColor, k);
                vertices [i] = vertex;
            }

            // The triangle stream lists three vertices for each triangle, so it replaces the
            // original mesh in full rather than editing it.
            vertexHelper.Clear ();
            vertexHelper.AddUIVertexTriangleStream (vertices);
        }
    }
}
