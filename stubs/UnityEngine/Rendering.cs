// Stand-in for the Unity engine (cameras, sprites, textures, materials, meshes, renderers,
// particles): nothing is drawn; each keeps its data where a check can read it. Not Unity's source.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    public class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;

        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; } = -1;

        public bool orthographic
        {
            get => m_Orthographic;
            set => m_Orthographic = value;
        }

        public float orthographicSize
        {
            get => m_OrthographicSize;
            set => m_OrthographicSize = value;
        }

        public bool useOcclusionCulling { get; set; }

        /// <summary>
        /// Unlike Unity, which returns the first enabled camera tagged "MainCamera", this stub
        /// returns whatever camera FindObjectOfType finds and ignores the tag.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        /// <summary>An orthographic camera's mapping of screen pixels to world units.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The camera's rotation, its orthographic flag and its near plane are ignored, and
            // position.z is returned unchanged, whereas Unity treats z as a distance in front of
            // the camera.
            var unitsPerPixel = orthographicSize * 2f / Screen.height;
            var center = transform.position;
            return new Vector3(center.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                center.y + (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
        }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 64;
        public int height { get; set; } = 64;
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
        public Rect rect { get; set; } = new Rect(0, 0, 64, 64);
        public float pixelsPerUnit { get; set; } = 100f;
        public Vector2 pivot { get; set; } = new Vector2(32, 32);
        public Texture2D texture { get; set; } = new Texture2D();

        public Vector2[] vertices => new[] { Corner(0, 0), Corner(0, 1), Corner(1, 1), Corner(1, 0) };

        public Vector2[] uv => new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };

        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };

        private Vector2 Corner(float u, float v) =>
            new Vector2((u * rect.width - pivot.x) / pixelsPerUnit, (v * rect.height - pivot.y) / pixelsPerUnit);
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it does not know; this stub always returns a new
        /// Shader carrying the name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source's shader and values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
        }

        private Material()
        {
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        public Color color { get; set; } = Color.white;

        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];

        public int vertexCount => vertices.Length;

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
            colors = new Color[0];
        }
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// Unity's mesh getter gives the renderer its own copy of the shared mesh; in this stub
        /// mesh and sharedMesh are the same object.
        /// </summary>
        public Mesh mesh { get; set; }
        public Mesh sharedMesh
        {
            get => mesh;
            set => mesh = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Unity's material getter makes a per-renderer copy; in this stub material and
        /// sharedMaterial are the same object.
        /// </summary>
        public Material material { get; set; }
        public Material sharedMaterial
        {
            get => material;
            set => material = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Emits nothing; it plays for a placeholder duration, and its particles live a while after.</summary>
    public class ParticleSystem : Component, IFrameDriven
    {
        internal const float PlaceholderDuration = 0.5f;
        private float playedTime = -1f;
        private bool started;
        private bool loop = true;
        private bool playOnAwake = true;

        /// <summary>A handle on the system's main settings, as in Unity.</summary>
        public struct MainModule
        {
            internal ParticleSystem system;

            /// <summary>
            /// In this stub the speed is stored only on the struct copy, and every read of main
            /// gives 1, whereas Unity writes it through to the system.
            /// </summary>
            public float simulationSpeed { get; set; }

            public bool loop
            {
                get => system.loop;
                set => system.loop = value;
            }

            public bool playOnAwake
            {
                get => system.playOnAwake;
                set => system.playOnAwake = value;
            }
        }

        public MainModule main => new MainModule { system = this, simulationSpeed = 1f };

        public bool isPlaying { get; private set; }

        /// <summary>
        /// withChildren is ignored, whereas Unity also plays child systems by default.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            started = true;
            isPlaying = true;
            playedTime = 0f;
        }

        public void Stop(bool withChildren = true) => isPlaying = false;

        public bool IsAlive(bool withChildren = true) => isPlaying || (playedTime >= 0f && playedTime < PlaceholderDuration * 2f);

        void IFrameDriven.Tick()
        {
            if (!started && playOnAwake) Play();
            if (playedTime < 0f) return;
            playedTime += Time.deltaTime;
            if (!loop && playedTime >= PlaceholderDuration) isPlaying = false;
        }
    }
}

namespace UnityEngine.Sprites
{
    /// <summary>A placeholder sprite fills its whole texture: no padding, the full UV square.</summary>
    public static class DataUtility
    {
        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;

        public static Vector4 GetOuterUV(Sprite sprite) => new Vector4(0, 0, 1, 1);
    }
}
