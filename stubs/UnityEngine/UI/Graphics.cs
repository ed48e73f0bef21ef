// Stand-in for the Unity engine (UnityEngine.UI graphics and mesh path): nothing is drawn. A dirty
// graphic rebuilds its mesh once a frame: OnPopulateMesh, then each IMeshModifier on its object,
// and the result stays in the graphic's mesh where a check can read it. Not Unity's source.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;

        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255), normal = Vector3.forward };
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(UIVertex vertex) => vertices.Add(vertex);

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) =>
            vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0, normal = Vector3.forward });

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = vertices.Count;
            vertices.AddRange(verts.Take(4));
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            Clear();
            vertices.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) indices.Add(i);
        }

        /// <summary>The mesh as a triangle stream: three vertices for each triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(indices.Select(i => vertices[i]));
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.vertices = vertices.Select(v => v.position).ToArray();
            mesh.colors = vertices.Select(v => (Color)v.color).ToArray();
            mesh.uv = vertices.Select(v => v.uv0).ToArray();
            mesh.triangles = indices.ToArray();
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, IFrameDriven
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;
        private bool verticesDirty = true;

        /// <summary>Stand-in only: the mesh built the last time the graphic was rebuilt.</summary>
        public Mesh mesh { get; } = new Mesh();

        public virtual Color color
        {
            get => m_Color;
            set
            {
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material
        {
            // Returns null when no material is set. Unity's getter falls back to defaultMaterial
            // in that case.
            get => m_Material;
            set => m_Material = value;
        }

        public virtual Texture mainTexture => null;

        public virtual Material defaultMaterial => new Material(Shader.Find("UI/Default"));

        public bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => (RectTransform)transform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetVerticesDirty() => verticesDirty = true;

        public virtual void SetAllDirty() => SetVerticesDirty();

        protected override void OnEnable() => SetAllDirty();

        /// <summary>The default mesh is one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Builds the mesh now, as the canvas does before it renders.</summary>
        public void Rebuild()
        {
            verticesDirty = false;
            var helper = new VertexHelper();
            OnPopulateMesh(helper);
            foreach (var modifier in GetComponents<IMeshModifier>())
            {
                // A disabled Behaviour is skipped here. Unity calls ModifyMesh on every
                // IMeshModifier on the object and leaves each effect to check IsActive itself.
                if (!(modifier is Behaviour behaviour) || behaviour.enabled) modifier.ModifyMesh(helper);
            }
            helper.FillMesh(mesh);
        }

        void IFrameDriven.Tick()
        {
            if (verticesDirty) Rebuild();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);

        /// <summary>
        /// Unity's BaseMeshEffect also marks the graphic dirty in OnDisable. Here disabling an
        /// effect leaves its changes in the mesh until something else dirties the graphic.
        /// </summary>
        protected override void OnEnable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// The clamped fill only marks the mesh dirty. Image has no OnPopulateMesh of its own in
        /// this stub, so the mesh stays one full quad whatever the fill or sprite, unlike Unity's
        /// Image.
        /// </summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                m_FillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture => sprite != null ? sprite.texture : null;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public bool supportRichText
        {
            get => m_RichText;
            set => m_RichText = value;
        }

        public TextAnchor alignment
        {
            get => m_Alignment;
            set => m_Alignment = value;
        }

        /// <summary>One quad for each character, laid out by TextLayout.</summary>
        protected override void OnPopulateMesh(VertexHelper vh) => TextLayout.Fill(this, vh);
    }
}
