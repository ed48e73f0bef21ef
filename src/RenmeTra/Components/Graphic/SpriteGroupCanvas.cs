/*
 * Draws many sprites as a single mesh. Callers hand over an array or list of sprite elements,
 * which marks the canvas dirty, and the next Update rebuilds the mesh from them once. The rebuild
 * reads each sprite's vertices, triangles and UVs through a static cache that every instance
 * shares. It then scales and moves them by the element's scale and position and writes them into
 * one set of mesh arrays. SetupRenderer pushes sorting order, sorting layer and the material tint
 * to the MeshRenderer: on enable, from the property setters, after every rebuild, and whenever the
 * color field differs from what was last applied. The accepted elements are dropped after each
 * rebuild, so every new drawing needs a fresh AcceptSpriteElements call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace RenmeTra.Components.Graphic
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class SpriteGroupCanvas : MonoBehaviour
    {
        /// <summary>
        /// Tint written to the material color rather than to vertices; colors for each sprite come
        /// from each element's SpriteColor instead.
        /// </summary>
        [SerializeField] protected Color color = Color.white;
        [SerializeField] protected int sortingOrder;
        [SerializeField] protected string sortingLayerName;

        /// <summary>
        /// Upper bound on elements per rebuild; entries at index 5000 and above in the accepted
        /// array are ignored.
        /// </summary>
        private static int MaxDrawCell = 5000;

        private bool isDirty;
        /// <summary>
        /// Static, so every canvas shares it; it gains one entry per distinct sprite instance drawn
        /// and is emptied only by Dispose.
        /// </summary>
        private readonly static List<VerticesInfo> spritVerticesCaches = new List<VerticesInfo>();
        private SpriteElement[] acceptedSpriteElements;
        /// <summary>
        /// Last color written to the material; Update compares it with color to catch changes made
        /// to the serialized field directly. It only advances when a material exists, so without
        /// one Update calls SetupRenderer again each frame.
        /// </summary>
        private Color beforeColor = Color.white;
        private MeshRenderer meshRenderer;
        private MeshFilter meshFilter;

        /// <summary>
        /// Get renderer of this object(Don't in the caches)
        /// </summary>
        public MeshRenderer MeshRenderer {
            get {
                // Looked up once, then kept in the field.
                return meshRenderer ?? (meshRenderer = GetComponent<MeshRenderer>());
            }
        }

        /// <summary>
        /// Get mesh filter of this object(Don't in the caches)
        /// </summary>
        MeshFilter MeshFilter {
            get {
                return meshFilter ?? (meshFilter = GetComponent<MeshFilter>());
            }
        }
        /// <summary>
        /// Get / Set sorting layer name
        /// </summary>
        public string SortingLayerName {
            get {
                return this.sortingLayerName;
            }
            set {
                this.sortingLayerName = value;
                // Applied to the renderer at once instead of waiting for the next rebuild.
                this.SetupRenderer();
            }
        }

        /// <summary>
        /// Get / Set sorting order
        /// </summary>
        public int SortingOrder {
            get {
                return this.sortingOrder;
            }
            set {
                this.sortingOrder = value;
                this.SetupRenderer();
            }
        }


        /// <summary>
        /// Get / Set color of sprites
        /// </summary>
        public Color Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                SetupRenderer();
            }
        }

        /// <summary>
        /// Get vertices info from cache
        /// </summary>
        /// <param name="sprite"></param>
        /// <returns></returns>
        static VerticesInfo GetVerticesInfoFromCache(Sprite sprite)
        {
            // Linear search by instance ID; the first geometry read for an ID is kept and never
            // refreshed for that ID.
            int id = sprite.GetInstanceID();
            var spriteVerticesCachesCount = spritVerticesCaches.Count;
            for (int i = 0; i < spriteVerticesCachesCount; i++)
            {
                if (spritVerticesCaches[i].InstanceId == id)
                {
                    return spritVerticesCaches[i];
                }
            }
            // not in catches -> caching
            var temp = new VerticesInfo(sprite);
            spritVerticesCaches.Add(temp);
            return temp;
        }

        void OnEnable()
        {
            SetupRenderer();
        }

        /// <summary>
        /// Accept sprite elements ready to draw
        /// </summary>
        /// <param name="spriteElements"></param>
        public void AcceptSpriteElements(List<SpriteElement> spriteElements)
        {
            // The list is copied, so later changes to it do not affect what is drawn; the array
            // overload below keeps the caller's array itself.
            this.acceptedSpriteElements = spriteElements.ToArray();
            SetDirty();
        }

        public void AcceptSpriteElements(SpriteElement[] spriteElements)
        {
            this.acceptedSpriteElements = spriteElements;
            SetDirty();
        }

        /// <summary>
        /// Call DrawSprites next frame!
        /// </summary>
        public void SetDirty()
        {
            // Only raises a flag; Update does the rebuild, so several calls in one frame cost a
            // single rebuild.
            this.isDirty = true;
        }

        /// <summary>
        /// Remove all sprites and set dirty
        /// </summary>
        public void ClearAllSprites()
        {
            this.acceptedSpriteElements = null;
            if (this.MeshRenderer != null)
            {
                if (this.MeshRenderer.sharedMaterial != null)
                {
                    // The texture is removed from the shared material, which affects every
                    // renderer using that material.
                    this.MeshRenderer.sharedMaterial.mainTexture = null;
                }
            }
            // The following rebuild finds no elements and leaves the mesh empty.
            this.SetDirty();
        }

        /// <summary>
        /// 各種設定を設定する
        /// </summary>
        void SetupRenderer()
        {
            // The material color is written only when a material exists; the sorting settings are
            // written regardless.
            if (this.MeshRenderer.sharedMaterial != null)
            {
                this.MeshRenderer.sharedMaterial.color = this.color;
                this.beforeColor = this.color;
            }
            this.MeshRenderer.sortingOrder = this.sortingOrder;
            this.MeshRenderer.sortingLayerName = this.sortingLayerName;
        }

        /// <summary>
        /// スプライト描画の直前に呼び出される
        /// </summary>
        protected virtual void OnBeforeDrawSprites()
        {
        }

        /// <summary>
        /// Rebuild in two passes: the first sums array sizes so each mesh array is allocated once,
        /// the second copies each sprite's data in at running offsets. Null elements and elements
        /// without a sprite are skipped in both passes, so the sizes match.
        /// </summary>
        void DrawSprites()
        {
            this.Initialize();
            // Cleared first, so a null element set leaves an empty mesh.
            this.MeshFilter.sharedMesh.Clear();


            if (this.acceptedSpriteElements != null)
            {
                // Only the first valid sprite's texture goes on the material; every later sprite's
                // UVs are sampled from that same texture.
                Texture2D useTexture = null;
                // スプライトの総数を数える（巨大なメッシュの事前確保のため）
                var spriteLength = Mathf.Min(this.acceptedSpriteElements.Length, MaxDrawCell);
                var totalVertexCount = 0;
                var totalPositionCount = 0;
                var totalTrianglesCount = 0;
                var totalUvCount = 0;
                var totalPositionOffset = 0;
                var totalTrianglesOffset = 0;
                var totalUvOffset = 0;
                var totalColOffset = 0;
                // 全情報量を数える
                for (int i = 0; i < spriteLength; ++i)
                {
                    var spriteElement = this.acceptedSpriteElements[i];
                    if (spriteElement == null || spriteElement.Sprite == null) continue;
                    var vInfo = GetVerticesInfoFromCache(spriteElement.Sprite);
                    totalVertexCount += vInfo.Verteces.Length;
                    totalPositionCount += vInfo.Verteces.Length;
                    totalTrianglesCount += vInfo.Triangles.Length;
                    totalUvCount += vInfo.Uvs.Length;
                }

                // 各情報量数分のデータ枠を事前に確保
                var colors = new Color[totalVertexCount];
                var positions = new Vector3[totalPositionCount];
                var triangles = new int[totalTrianglesCount];
                var uvs = new Vector2[totalUvCount];

                // 1スプライト毎に情報を加算しながらメッシュに書き込んでいく
                var vertexOffset = 0;
                for (int i = 0; i < spriteLength; ++i)
                {
                    var spriteElement = this.acceptedSpriteElements[i];
                    if (spriteElement == null || spriteElement.Sprite == null) continue;
                    if (useTexture == null)
                    {
                        useTexture = spriteElement.Sprite.texture;
                    }

                    var vInfo = GetVerticesInfoFromCache(spriteElement.Sprite);
                    var scaledVert = new Vector3[vInfo.Verteces.Length];
                    var colorsTemps = new Color[vInfo.Verteces.Length];
                    for (int j = 0; j < vInfo.Verteces.Length; ++j)
                    {
                        // Vertices are scaled per axis, then moved; z stays 0. Example: vertex
                        // (0.5, -0.5), scale (2, 2), position (1, 0) gives (2, -1, 0).
                        scaledVert[j] = new Vector3(vInfo.Verteces[j].x * spriteElement.Scale.x + spriteElement.Position.x,
                            vInfo.Verteces[j].y * spriteElement.Scale.y + spriteElement.Position.y);
                        // Every vertex of an element gets the same color.
                        colorsTemps[j] = spriteElement.SpriteColor;
                    }
                    var trianglesTempMax = 0;
                    var trianglesTemp = new int[vInfo.Triangles.Length];
                    for (int j = 0; j < vInfo.Triangles.Length; ++j)
                    {
                        // Indices are shifted past the vertices already written. Example: two
                        // quads with 4 vertices and indices 0 to 3 each; the first keeps 0 to 3
                        // and sets vertexOffset to 4, the second becomes 4 to 7.
                        var triangle = vInfo.Triangles[j] + vertexOffset;
                        trianglesTempMax = Mathf.Max(trianglesTempMax, triangle);
                        trianglesTemp[j] = triangle;
                        if (j >= vInfo.Triangles.Length - 1)
                        {
                            // The next sprite's offset is this sprite's highest shifted index plus
                            // one, which equals the running vertex count when each of its vertices
                            // is referenced.
                            vertexOffset = trianglesTempMax + 1;
                        }
                    }

                    Array.Copy(scaledVert, 0, positions, totalPositionOffset, scaledVert.Length);
                    Array.Copy(trianglesTemp, 0, triangles, totalTrianglesOffset, trianglesTemp.Length);
                    Array.Copy(vInfo.Uvs, 0, uvs, totalUvOffset, vInfo.Uvs.Length);
                    Array.Copy(colorsTemps, 0, colors, totalColOffset, colorsTemps.Length);

                    totalPositionOffset += scaledVert.Length;
                    totalTrianglesOffset += trianglesTemp.Length;
                    totalUvOffset += vInfo.Uvs.Length;
                    totalColOffset += colorsTemps.Length;
                }

                // 最後にデータを追加
                this.MeshFilter.sharedMesh.vertices = positions;
                this.MeshFilter.sharedMesh.triangles = triangles;
                this.MeshFilter.sharedMesh.uv = uvs;
                this.MeshFilter.sharedMesh.colors = colors;

                // マテリアルにテクスチャを設定
                if (useTexture != null)
                {
                    // With no valid sprite, the previous texture stays on the material.
                    this.MeshRenderer.sharedMaterial.mainTexture = useTexture;
                }
            }

            this.SetupRenderer();

            // Dropped after drawing; a later SetDirty without new elements yields an empty mesh.
            this.acceptedSpriteElements = null;
        }

        void Initialize()
        {
            // マテリアルの設定
            if (this.MeshRenderer.sharedMaterial == null)
            {
                // Made only when the renderer has no material; Sprites/Default multiplies vertex
                // color by the material color, so both the element colors and color tint the
                // result.
                this.MeshRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            // メッシュの設定
            if (this.MeshFilter.sharedMesh == null)
            {
                // A new mesh only when none is assigned; later rebuilds reuse and clear it.
                this.MeshFilter.sharedMesh = new Mesh();
            }
        }

        public void Dispose()
        {
            isDirty = false;
            acceptedSpriteElements = null;
            // Empties the static cache shared by all canvases, so other instances fill it again on
            // their next rebuild.
            spritVerticesCaches.Clear();
            this.meshFilter = null;
            this.meshRenderer = null;
        }

        /// <summary>
        /// Runs a pending rebuild, then reapplies renderer settings if the color field changed
        /// since it was last applied. A subclass that overrides Update must call this base version
        /// to keep drawing.
        /// </summary>
        protected virtual void Update()
        {
            if (this.isDirty)
            {
                // Runs before the rebuild, so elements a subclass accepts here are drawn in this
                // same frame.
                this.OnBeforeDrawSprites();
                this.DrawSprites();
                this.isDirty = false;
            }
            if (this.beforeColor != this.color)
            {
                this.SetupRenderer();
            }
        }

        protected virtual void OnDestroy()
        {
            this.Dispose();
        }

        /// <summary>
        /// Copy of a sprite's mesh data keyed by its instance ID; the ushort triangle indices are
        /// widened to int when copied into the mesh array.
        /// </summary>
        public struct VerticesInfo
        {
            public int InstanceId;
            public Vector2[] Verteces;
            public ushort[] Triangles;
            public Vector2[] Uvs;

            public VerticesInfo(Sprite sprite)
            {
                this.InstanceId = sprite.GetInstanceID();
                this.Verteces = sprite.vertices;
                this.Triangles = sprite.triangles;
                this.Uvs = sprite.uv;
            }
        }
    }
}
