/*
 * Plays sound effects set in the inspector through the shared audio manager, attaching each one to
 * this game object at volume 1. PlaySe picks a clip by index and keeps the handle of every looping
 * sound it starts. StopLoopPlayingSe stops, disposes and forgets those handles, and OnDestroy runs
 * it so loops do not outlive the object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Milarel.Audio;
using RenmeTra.Audio;
using System.Collections.Generic;
using ActionMessage = System.Action<RenmeTra.Audio.Se>;

namespace Milarel.Components.SoundEffectBehaviour
{
    /// <summary>
    /// 音声を再生するビヘイビア.
    /// </summary>
    public class SoundEffectBehaviour : MonoBehaviour
    {
        [SerializeField]
        private AudioClipForSoundEffectBehaviour[] audioClips;

        private readonly List<Se> loopPlayingSoundEffects = new List<Se>();

        public void PlaySe(int audioClipIndex)
        {
            // An index at or past the array length returns without playing; e.g. with 3 clips,
            // index 3 does nothing.
            if (audioClips.Length <= audioClipIndex)
            {
                return;
            }

            var playingSoundEffect = MilarelAudioManager.GetInstance().PlaySe(audioClips[audioClipIndex].seAudioClip,
                                                                           audioClips[audioClipIndex].isLoop, gameObject, 1f);
            // Only looping sounds are kept, because they are the ones StopLoopPlayingSe must end
            // later; a null handle from the manager is not stored.
            if (playingSoundEffect != null && audioClips[audioClipIndex].isLoop == true)
            {
                loopPlayingSoundEffects.Add(playingSoundEffect);
            }
        }

        public void StopLoopPlayingSe()
        {
            loopPlayingSoundEffects.ForEach((se) =>
            {
                se.Stop();
                se.Dispose();
            });
            // Clearing after the loop keeps disposed handles from being stopped again on a later
            // call.
            loopPlayingSoundEffects.Clear();
        }

        protected virtual void OnDestroy()
        {
            StopLoopPlayingSe();
            
            audioClips = null;
        }
    }
}
