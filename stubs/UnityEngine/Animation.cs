// Stand-in for the Unity engine (Animator and animation assets): Play sets the state and its
// normalized time, which then grows with the frame time over a short placeholder length;
// parameters are stored; each state plays the clip named like it. Not Unity's source.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimationClip : Object
    {
    }

    /// <summary>Its controller and overrides are serialized fields, so that Instantiate copies them.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private List<string> m_OriginalClipNames = new List<string>();
        [SerializeField] private List<AnimationClip> m_OverrideClips = new List<AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        public AnimationClip this[string name]
        {
            get
            {
                var index = m_OriginalClipNames.IndexOf(name);
                return index < 0 ? null : m_OverrideClips[index];
            }
            set
            {
                var index = m_OriginalClipNames.IndexOf(name);
                if (index >= 0) m_OverrideClips[index] = value;
                else
                {
                    m_OriginalClipNames.Add(name);
                    m_OverrideClips.Add(value);
                }
            }
        }
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime,
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length => Animator.PlaceholderLength;
    }

    internal interface IFrameDriven
    {
        void Tick();
    }

    public class Animator : Behaviour, IFrameDriven
    {
        /// <summary>Every state lasts this long; there are no real clips.</summary>
        internal const float PlaceholderLength = 0.25f;

        [SerializeField] private RuntimeAnimatorController m_Controller;
        private static readonly Dictionary<int, string> stateNames = new Dictionary<int, string>();
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private AnimatorStateInfo state;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        public float speed { get; set; } = 1f;

        public AnimatorUpdateMode updateMode { get; set; }

        public int layerCount => 1;

        /// <summary>A stable hash of the name (FNV-1a), the same on every run.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (var c in name) hash = (hash ^ c) * 16777619;
                stateNames[(int)hash] = name;
                return (int)hash;
            }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) =>
            Play(StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            state = new AnimatorStateInfo { fullPathHash = stateNameHash, normalizedTime = normalizedTime };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;

        /// <summary>
        /// Stand-in only: the clip the current state plays, the clip named like the state's last
        /// part, or the clip an override controller puts in that one's place.
        /// </summary>
        public AnimationClip clip
        {
            get
            {
                if (!stateNames.TryGetValue(state.fullPathHash, out var path)) return null;
                var clipName = path.Substring(path.LastIndexOf('.') + 1);
                return (runtimeAnimatorController as AnimatorOverrideController)?[clipName] ?? new AnimationClip { name = clipName };
            }
        }

        public void SetBool(int id, bool value) => parameters[id] = value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);


        public void Update(float deltaTime)
        {
            state.normalizedTime += deltaTime * speed / PlaceholderLength;
        }

        void IFrameDriven.Tick() => Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
    }
}
