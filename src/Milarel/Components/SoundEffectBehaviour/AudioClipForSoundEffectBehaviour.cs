/*
 * Serializable pairing of a sound-effect clip with a flag saying whether it should loop.
 */
using System;
using UnityEngine;

namespace Milarel.Components.SoundEffectBehaviour
{
    [Serializable]
    public class AudioClipForSoundEffectBehaviour
    {
        public AudioClip seAudioClip;
        public bool isLoop;
    }
}
