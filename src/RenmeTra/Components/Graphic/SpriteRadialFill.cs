/*
 * Renders one sprite as a radial fill. The sprite rectangle is split into four quadrants around
 * its centre, and each quadrant receives a quarter of the fill amount. A partly filled quadrant is
 * cut into a wedge by moving its corners along its edges. GenerateSpriteMesh rebuilds the mesh
 * from scratch through AddQuad on enable and whenever the sprite, color or fill amount is set; the
 * color is baked into vertex colors, not the material. Initialize makes sure a material and a mesh
 * exist, SetupRenderer copies the sprite texture and sorting settings to the renderer, and Dispose
 * destroys the mesh and any material this component created.
 */
using System.Linq;
using UnityEngine;

namespace RenmeTra.Components.Graphic
{
    /// <summary>
    /// Sprite fill
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class SpriteRadialFill : MonoBehaviour
    {
        /// <summary>
        /// Begin direction
        /// </summary>
        public enum FillBegin
        {
            /// <summary>
            /// ↓
            /// </summary>
            Bottom = 0,
            /// <summary>
            /// →
            /// </summary>
            Right = 1,
            /// <summary>
            /// ↑
            /// </summary>
            Top = 2,
            /// <summary>
            /// ←
            /// </summary>
            Left = 3
        }

        #region Member

        /// <summary>
        /// Target sprite
        /// </summary>
        [SerializeField] protected Sprite sprite;

        /// <summary>
        /// Color
        /// </summary>
        [SerializeField] protected Color color = Color.white;

        /// <summary>
        /// Fill begin direction
        /// </summary>
        [SerializeField] protected FillBegin fillBegin;

        /// <summary>
        /// Sorting order
        /// </summary>
        [SerializeField] protected int sortingOrder;

        /// <summary>
        /// Sorting layer name
        /// </summary>
        [SerializeField] protected string sortingLayerName;

        /// <summary>
        /// Fill amount
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        protected float fillAmount = 1;

        /// <summary>
        /// Fill clockwise?
        /// </summary>
        [SerializeField] protected bool fillClockwise = false;

        /// <summary>
        /// Cached xy vertex position
        /// </summary>
        private readonly Vector3[] cachedXy = new Vector3[4];

        /// <summary>
        /// Cached uv vertex position
        /// </summary>
        private readonly Vector3[] cachedUv = new Vector3[4];

        /// <summary>
        /// Caching mesh renderer
        /// </summary>
        private MeshRenderer meshRenderer;

        /// <summary>
        /// Caching mesh filter
        /// </summary>
        private MeshFilter meshFilter;

        /// <summary>
        /// The default material copy made for this fill
        /// </summary>
        private Material createdMaterial;

        #endregion

        #region Properties ( Getter and setter )

        /// <summary>
        /// Get renderer of this object(Don't in the caches)
        /// </summary>
        public MeshRenderer MeshRenderer {
            get {
                // Looked up once, then kept in the field.
                return this.meshRenderer ?? (this.meshRenderer = GetComponent<MeshRenderer>());
            }
        }

        /// <summary>
        /// Get mesh filter of this object(Don't in the caches)
        /// </summary>
        MeshFilter MeshFilter
        {
            get
            {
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
                // Color lives in the vertex colors, so the mesh must be rebuilt for it to show;
                // assigning the serialized field directly does not redraw.
                DrawSprites();
            }
        }

        /// <summary>
        /// Get / Set fill amount
        /// </summary>
        public float FillAmount
        {
            get { return this.fillAmount; }
            set
            {
                this.fillAmount = value;
                // Clamped after storing, so the kept value is always within 0 to 1 whatever is
                // passed in; then the mesh is rebuilt.
                if (fillAmount < 0f)
                {
                    fillAmount = 0f;
                }
                if (fillAmount > 1f)
                {
                    fillAmount = 1f;
                }
                DrawSprites();
            }
        }

        /// <summary>
        /// Get / Set sprite
        /// </summary>
        public Sprite Sprite
        {
            get { return this.sprite; }
            set
            {
                this.sprite = value;
                // SetupRenderer runs first, so the material carries the new sprite's texture
                // before the mesh that samples it is built.
                SetupRenderer();
                DrawSprites();
            }
        }

        #endregion

        /// <summary>
        /// Sprite用のメッシュを生成する
        /// </summary>
        private void GenerateSpriteMesh()
        {
            // MeshFilter.mesh gives this filter its own mesh instance, Unity copying a shared mesh
            // on first access, so clearing it leaves other objects alone.
            var mesh = this.MeshFilter.mesh;
            if (mesh == null)
            {
                mesh = new Mesh();
            }
            else
            {
                mesh.Clear();
            }

            if (this.sprite != null)
            {
                // Left, bottom, right and top edges in local units around the pivot.
                var dimension = this.GetDrawingDimensions();
                var v = this.sprite != null ? UnityEngine.Sprites.DataUtility.GetOuterUV(sprite) : Vector4.zero;

                // The sprite's outer UV rectangle within its texture, as min x, min y, max x, max
                // y.
                var uvMinX = v.x;
                var uvMinY = v.y;
                var uvMaxX = v.z;
                var uvMaxY = v.w;

                // Quadrant i is 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right; x and z
                // pick its horizontal half, y and w its vertical half.
                for (var i = 0; i < 4; ++i)
                {
                    float x, z;
                    if (i < 2)
                    {
                        x = 0f;
                        z = 0.5f;
                    }
                    else
                    {
                        x = 0.5f;
                        z = 1f;
                    }

                    float y, w;
                    if (i == 0 || i == 3)
                    {
                        y = 0f;
                        w = 0.5f;
                    }
                    else
                    {
                        y = 0.5f;
                        w = 1f;
                    }

                    // Vertex order is 0 (left, bottom), 1 (left, top), 2 (right, top), 3 (right,
                    // bottom); the UVs below follow the same order so the cut moves both alike.
                    this.cachedXy[0].x = Mathf.Lerp(dimension.x, dimension.z, x);
                    this.cachedXy[1].x = this.cachedXy[0].x;
                    this.cachedXy[2].x = Mathf.Lerp(dimension.x, dimension.z, z);
                    this.cachedXy[3].x = this.cachedXy[2].x;

                    this.cachedXy[0].y = Mathf.Lerp(dimension.y, dimension.w, y);
                    this.cachedXy[1].y = Mathf.Lerp(dimension.y, dimension.w, w);
                    this.cachedXy[2].y = this.cachedXy[1].y;
                    this.cachedXy[3].y = this.cachedXy[0].y;

                    this.cachedUv[0].x = Mathf.Lerp(uvMinX, uvMaxX, x);
                    this.cachedUv[1].x = this.cachedUv[0].x;
                    this.cachedUv[2].x = Mathf.Lerp(uvMinX, uvMaxX, z);
                    this.cachedUv[3].x = this.cachedUv[2].x;
                    this.cachedUv[0].y = Mathf.Lerp(uvMinY, uvMaxY, y);
                    this.cachedUv[1].y = Mathf.Lerp(uvMinY, uvMaxY, w);
                    this.cachedUv[2].y = this.cachedUv[1].y;
                    this.cachedUv[3].y = this.cachedUv[0].y;

                    // Each quadrant takes its slice of fillAmount times 4 by its place in the
                    // sweep order; fillBegin rotates that order and the counterclockwise branch
                    // reverses it. Example: clockwise from Bottom with fillAmount 0.6 gives 2.4.
                    // Quadrants 0 and 1 get 2.4 and 1.4, clamped to full. Quadrant 2 gets 0.4, and
                    // quadrant 3 gets -0.6, clamped to zero and left out.
                    float val = this.fillClockwise
                        ? this.fillAmount * 4f - (i + (int)this.fillBegin) % 4
                        : this.fillAmount * 4f - (3 - (i + (int)this.fillBegin) % 4);

                    // (i + 2) % 4 picks the vertex that sits at the sprite's centre, e.g. vertex 2
                    // (right, top) of the bottom-left quadrant, so every wedge pivots around the
                    // centre.
                    if (RadialCut(this.cachedXy, this.cachedUv, Mathf.Clamp01(val), this.fillClockwise, (i + 2) % 4))
                    {
                        AddQuad(ref mesh, this.cachedXy, this.color, this.cachedUv);
                    }
                }

                // After the quadrants, a full-size quad with zero alpha and zero UVs is appended;
                // it is invisible but keeps the mesh, and so its recalculated bounds, spanning the
                // whole sprite at any fill amount.
                v = dimension;

                this.cachedXy[0].x = v.x;
                this.cachedXy[0].y = v.y;
                this.cachedXy[1].x = v.x;
                this.cachedXy[1].y = v.w;
                this.cachedXy[2].x = v.z;
                this.cachedXy[2].y = v.w;
                this.cachedXy[3].x = v.z;
                this.cachedXy[3].y = v.y;

                this.cachedUv[0] = Vector3.zero;
                this.cachedUv[1] = Vector3.zero;
                this.cachedUv[2] = Vector3.zero;
                this.cachedUv[3] = Vector3.zero;

                AddQuad(ref mesh, this.cachedXy, new Color(0f, 0f, 0f, 0f), this.cachedUv);
            }

            // Assigned back, which also installs a newly created mesh.
            this.MeshFilter.mesh = mesh;
        }

        /// <summary>
        /// Add mesh
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="quadPositions"></param>
        /// <param name="color"></param>
        /// <param name="quadUVs"></param>
        private static void AddQuad(ref Mesh mesh, Vector3[] quadPositions, Color32 color, Vector3[] quadUVs)
        {
            // Each call copies the mesh's whole arrays, grows them by four and writes them back;
            // one GenerateSpriteMesh call adds at most five quads this way.
            var vCount = mesh.vertexCount;

            var vertices = mesh.vertices;
            var colors = mesh.colors;
            var uv = mesh.uv;
            var triangles = mesh.triangles.ToList();

            System.Array.Resize(ref vertices, vertices.Length + 4);
            System.Array.Resize(ref colors, colors.Length + 4);
            System.Array.Resize(ref uv, uv.Length + 4);

            for (var i = 0; i < 4; ++i)
            {
                vertices[vCount + i] = quadPositions[i];
                colors[vCount + i] = color;
                uv[vCount + i] = quadUVs[i];
            }

            // Two triangles, 0-1-2 and 2-3-0; with the vertex order left-bottom, left-top,
            // right-top, right-bottom they wind clockwise as seen from the front.
            triangles.Add(vCount + 0); //1
            triangles.Add(vCount + 1); //2
            triangles.Add(vCount + 2); //3
            triangles.Add(vCount + 2); //3
            triangles.Add(vCount + 3); //4
            triangles.Add(vCount + 0); //1

            // Vertices go in before triangles, so the new indices are valid when the triangles are
            // set.
            mesh.vertices = vertices;
            mesh.colors = colors;
            mesh.uv = uv;
            mesh.triangles = triangles.ToArray();
        }

        /// <summary>
        /// Cut by fill amount
        /// </summary>
        /// <param name="xy"></param>
        /// <param name="uv"></param>
        /// <param name="fill"></param>
        /// <param name="invert"></param>
        /// <param name="corner"></param>
        /// <returns></returns>
        private static bool RadialCut(Vector3[] xy, Vector3[] uv, float fill, bool invert, int corner)
        {
            // A quadrant with practically no fill returns false and gets no quad; a nearly full
            // one without inversion is kept uncut.
            if (fill < 0.001f) return false;
            // For odd centre corners, which belong to the top-left and bottom-right quadrants, the
            // cut direction is flipped.
            if ((corner & 1) == 1) invert = !invert;
            if (!invert && fill > 0.999f) return true;
            var value = Mathf.Clamp01(fill);
            if (invert) value = 1f - value;
            // The fill maps to an angle of up to a quarter turn (π/2 radians); its cosine and sine
            // define the ray from the centre corner that bounds the wedge.
            value *= 1.57079637f;
            var cos = Mathf.Cos(value);
            var sin = Mathf.Sin(value);
            // Positions and UVs are cut with the same numbers, so the texture stays aligned with
            // the cut shape.
            RadialCut(xy, cos, sin, invert, corner);
            RadialCut(uv, cos, sin, invert, corner);
            return true;
        }

        /// <summary>
        /// Det verteces
        /// </summary>
        /// <param name="xy"></param>
        /// <param name="cos"></param>
        /// <param name="sin"></param>
        /// <param name="invert"></param>
        /// <param name="corner"></param>
        private static void RadialCut(Vector3[] xy, float cos, float sin, bool invert, int corner)
        {
            // Corner is the centre vertex; next, opposite and previous follow it in vertex order.
            // Whichever of cos and sin is larger is scaled to 1 so the ray reaches the far edge,
            // and the other becomes the tangent or cotangent of the angle, the fraction along that
            // edge where the cut lands. Moving vertices onto that point turns the quad into the
            // wedge.
            var nextCorner = (corner + 1) % 4;
            var oppositeCorner = (corner + 2) % 4;
            var previousCorner = (corner + 3) % 4;
            // Odd corners repeat the even case below with the roles of the next and previous
            // vertices exchanged.
            if ((corner & 1) == 1)
            {
                if (sin > cos)
                {
                    cos /= sin;
                    sin = 1f;
                    if (invert)
                    {
                        xy[nextCorner].x = Mathf.Lerp(xy[corner].x, xy[oppositeCorner].x, cos);
                        xy[oppositeCorner].x = xy[nextCorner].x;
                    }
                }
                else if (cos > sin)
                {
                    sin /= cos;
                    cos = 1f;
                    if (!invert)
                    {
                        xy[oppositeCorner].y = Mathf.Lerp(xy[corner].y, xy[oppositeCorner].y, sin);
                        xy[previousCorner].y = xy[oppositeCorner].y;
                    }
                }
                else
                {
                    // At exactly 45 degrees both become 1, so the cut runs to the far corner of
                    // the quadrant.
                    cos = 1f;
                    sin = 1f;
                }

                if (!invert)
                {
                    xy[previousCorner].x = Mathf.Lerp(xy[corner].x, xy[oppositeCorner].x, cos);
                    return;
                }

                xy[nextCorner].y = Mathf.Lerp(xy[corner].y, xy[oppositeCorner].y, sin);
                return;
            }

            // Example for an even corner without inversion at 30 degrees: cos 0.866 beats sin 0.5,
            // so sin becomes 0.577. Next and opposite move 57.7% of the way from the centre's y
            // toward the opposite vertex's y, then next takes the opposite vertex's x, since cos
            // is 1.
            if (cos > sin)
            {
                sin /= cos;
                cos = 1f;
                if (!invert)
                {
                    xy[nextCorner].y = Mathf.Lerp(xy[corner].y, xy[oppositeCorner].y, sin);
                    xy[oppositeCorner].y = xy[nextCorner].y;
                }
            }
            else if (sin > cos)
            {
                cos /= sin;
                sin = 1f;
                if (invert)
                {
                    xy[oppositeCorner].x = Mathf.Lerp(xy[corner].x, xy[oppositeCorner].x, cos);
                    xy[previousCorner].x = xy[oppositeCorner].x;
                }
            }
            else
            {
                cos = 1f;
                sin = 1f;
            }

            if (invert)
            {
                xy[previousCorner].y = Mathf.Lerp(xy[corner].y, xy[oppositeCorner].y, sin);
                return;
            }

            xy[nextCorner].x = Mathf.Lerp(xy[corner].x, xy[oppositeCorner].x, cos);
        }

        /// <summary>
        /// Get drawing dimensions
        /// </summary>
        /// <returns></returns>
        private Vector4 GetDrawingDimensions()
        {
            if (this.sprite == null)
            {
                return Vector4.zero;
            }

            // Padding is the transparent margin trimmed from the sprite, in pixels, as left,
            // bottom, right, top.
            var padding = this.sprite == null ? Vector4.zero : UnityEngine.Sprites.DataUtility.GetPadding(this.sprite);
            var size = this.sprite == null ? Vector2.zero : new Vector2(this.sprite.rect.width, this.sprite.rect.height);

            var rect = this.sprite.rect;
            var spriteWidth = Mathf.RoundToInt(size.x);
            var spriteHeight = Mathf.RoundToInt(size.y);
            var normalizedPadding = new Vector4(padding.x / spriteWidth, padding.y / spriteHeight, (spriteWidth - padding.z) / spriteWidth,
                (spriteHeight - padding.w) / spriteHeight);
            // Width and height left after removing right and top padding. Example: a 100 by 50
            // pixel sprite with no padding, 100 pixels per unit and pivot (50, 25) yields (-0.5,
            // -0.25, 0.5, 0.25).
            var drawWidth = rect.width * normalizedPadding.z;
            var drawHeight = rect.height * normalizedPadding.w;
            // The x terms reduce to -pivot.x / pixelsPerUnit and
            // (rect.width * normalizedPadding.z - pivot.x) / pixelsPerUnit for the left and right
            // edges, the y terms likewise with the height.
            return new Vector4(-(drawWidth / this.sprite.pixelsPerUnit * (this.sprite.pivot.x / drawWidth)),
                -(drawHeight / this.sprite.pixelsPerUnit * (this.sprite.pivot.y / drawHeight)),
                (drawWidth - this.sprite.pivot.x) / this.sprite.pixelsPerUnit,
                (drawHeight - this.sprite.pivot.y) / this.sprite.pixelsPerUnit);
        }

        void OnEnable()
        {
            // Renderer settings come before the mesh, so the texture is in place when the mesh is
            // first drawn.
            this.SetupRenderer();
            this.DrawSprites();
        }

        /// <summary>
        /// 各種設定を設定する
        /// </summary>
        private void SetupRenderer()
        {
            // Initialize first, so a material exists to receive the texture.
            Initialize();

            if (this.MeshRenderer.sharedMaterial != null && sprite != null)
            {
                // The texture is only reassigned when it differs.
                if (this.MeshRenderer.sharedMaterial.mainTexture != this.sprite.texture)
                {
                    this.MeshRenderer.sharedMaterial.mainTexture = this.sprite.texture;
                }
            }
            this.MeshRenderer.sortingOrder = this.sortingOrder;
            this.MeshRenderer.sortingLayerName = this.sortingLayerName;
        }

        /// <summary>
        /// 描画する
        /// </summary>
        private void DrawSprites()
        {
            // Guarantees a mesh and material are assigned before GenerateSpriteMesh reads the
            // mesh.
            this.Initialize();
            this.GenerateSpriteMesh();
        }

        private void Initialize()
        {
            // マテリアルの設定
            if (this.MeshRenderer.sharedMaterial == null)
            {
                // Falls back to a copy of Unity's built-in default sprite material, loaded through
                // GetBuiltinResource, so setting this sprite's texture leaves other fills alone.
                this.MeshRenderer.sharedMaterial = new Material(Resources.GetBuiltinResource<Material>("Sprites-Default.mat"));
                // Remembered so Dispose destroys only a material made here, not one assigned in
                // the editor.
                this.createdMaterial = this.MeshRenderer.sharedMaterial;
            }

            // メッシュの設定
            if (this.MeshFilter.sharedMesh == null)
            {
                this.MeshFilter.sharedMesh = new Mesh();
            }
        }

        public void Dispose()
        {
            // The mesh and the material copy belong to this fill alone.
            if (this.meshFilter != null)
            {
                Destroy(this.meshFilter.sharedMesh);
            }
            Destroy(this.createdMaterial);
            this.meshFilter = null;
            this.meshRenderer = null;
        }

        /// <summary>
        /// Calls Dispose, so the mesh and any created material are destroyed together with the
        /// component.
        /// </summary>
        protected virtual void OnDestroy()
        {
            this.Dispose();
        }
    }
}
