// Stand-in for the Unity engine (audio): nothing is heard, but a source keeps its clip, volume
// and playing state, and a clip that does not loop stops after its placeholder length.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Every placeholder clip lasts one second.</summary>
        public float length => 1f;
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour, IFrameDriven
    {
        private float playedTime;
        private bool paused;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            playedTime = 0f;
            paused = false;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            paused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            isPlaying = true;
        }

        void IFrameDriven.Tick()
        {
            if (!isPlaying) return;
            playedTime += Time.unscaledDeltaTime;
            if (!loop && clip != null && playedTime >= clip.length) isPlaying = false;
        }
    }
}
