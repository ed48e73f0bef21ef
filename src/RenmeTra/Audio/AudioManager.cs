/*
 * Plays background music and sound effects through AudioSource components created on demand, with
 * one shared AudioManager reached through GetInstance. Each Bgm or Se wraps its own AudioSource,
 * and the manager keeps lists of both so that master, BGM and SE volume changes reach every live
 * source. Clips played by ID must first be added with CacheAudioClip. Update moves the manager to
 * the followed camera and advances BGM fades. A Bgm leaves its list when its stop completes, and a
 * coroutine disposes each Se once it stops playing. Switching tracks fades out the old Bgm while
 * the new one fades in, so both can sound at once.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

namespace RenmeTra.Audio
{
    /// <summary>
    /// オーディオ管理クラス
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by GetInstance.
        /// </summary>
        private static AudioManager instance;

        /// <summary>
        /// Gates Update. An AudioManager that GetInstance finds in the scene, rather than creates,
        /// does nothing in Update until Initialize is called on it.
        /// </summary>
        private bool initialized;

        private Bgm currentBgm;

        private Camera followTarget;

        private float baseAudioVolume = 1.0f;
        private float baseBgmVolume = 1.0f;
        private float baseSeVolume = 1.0f;

        private readonly List<Bgm> bgms = new List<Bgm>();

        private readonly List<Se> soundEffects = new List<Se>();

        private readonly Dictionary<string, AudioClip> cachedAudioClips = new Dictionary<string, AudioClip>();

        public AudioListener AudioListener { get; private set; }

        /// <summary>
        /// Lookup order: the cached instance, then any AudioManager already in the scene, then a
        /// new GameObject. Only the last path calls Initialize.
        /// </summary>
        public static AudioManager GetInstance()
        {
            if (instance == null)
            {
                instance = UnityEngine.Object.FindObjectOfType<AudioManager>();
                if (instance == null)
                {
                    var obj = new GameObject
                    {
                        name = "AudioManager"
                    };
                    instance = obj.AddComponent<AudioManager>();
                    instance.Initialize();
                }
            }
            return instance;
        }

        /// <summary>
        /// Adds the AudioListener that FollowCamera keeps at the camera's pose, and enables Update.
        /// </summary>
        public void Initialize()
        {
            AudioListener = gameObject.AddComponent<AudioListener>();
            initialized = true;
        }

        void Update()
        {
            if (!initialized)
            {
                return;
            }

            FollowCamera();

            if (bgms != null)
            {
                // Backward index loop because a fade out finishing inside Update removes its Bgm
                // from this list, which must not skip the next one.
                for (int i = bgms.Count - 1; i >= 0; i--)
                {
                    bgms[i].Update();
                }
            }
        }

        /// <summary>
        /// When no camera was given, or the given one has been destroyed (Unity's null check is
        /// true for destroyed objects), Camera.main is used instead. Sources default to this
        /// object, so BGM and SE then sound from the listener's own position.
        /// </summary>
        private void FollowCamera()
        {
            if (followTarget == null)
            {
                followTarget = Camera.main;
            }

            if (followTarget != null)
            {
                // カメラの位置に強制的に追従させる
                transform.position = followTarget.transform.position;
                transform.forward = followTarget.transform.forward;
            }
        }

        /// <summary>
        /// AudioListenerを置くカメラを登録する
        /// </summary>
        public void AcceptCamera(Camera targetCamera)
        {
            // Passing null makes the next FollowCamera fall back to Camera.main.
            followTarget = targetCamera;
        }

        /// <summary>
        /// BGMを停止する
        /// </summary>
        /// <param name="fadeOutSec">フェードの秒数</param>
        public void StopCurrentBgm(float fadeOutSec = 0)
        {
            if (currentBgm != null)
            {
                // currentBgm is cleared right away, while the Bgm stays in bgms until
                // OnCompleteStopBgm runs. With fadeOutSec 0, that happens inside this call.
                currentBgm.Stop(fadeOutSec, OnCompleteStopBgm);
                currentBgm = null;
            }
        }

        /// <summary>
        /// BGMの再生を一時停止する
        /// </summary>
        public void PauseCurrentBgm()
        {
            if (currentBgm != null)
            {
                currentBgm.Pause();
            }
        }

        /// <summary>
        /// BGMの一時停止を解除する
        /// </summary>
        public void UnPauseCurrentBgm()
        {
            if (currentBgm != null)
            {
                currentBgm.UnPause();
            }
        }

        /// <summary>
        /// AudioClipキャッシュ取得
        /// </summary>
        /// <param name="audioClipId">対象のキー値</param>
        /// <returns>オーディオクリップ</returns>
        private AudioClip GetAudioClipFromCache(string audioClipId)
        {
            // Returns null for an unknown ID, which both ID-based play methods report with
            // LogError.
            if (cachedAudioClips.ContainsKey(audioClipId))
            {
                return cachedAudioClips[audioClipId];
            }

            return null;
        }

        /// <summary>
        /// AudioClipをキャッシュ
        /// </summary>
        public void CacheAudioClip(string audioClipId, AudioClip audioClip)
        {
            // Dictionary.Add throws ArgumentException if the ID is already cached, so remove the
            // ID first to replace its clip.
            cachedAudioClips.Add(audioClipId, audioClip);
        }

        /// <summary>
        /// 指定したAudioClipIdのキャッシュを削除
        /// </summary>
        public void RemoveAudioClipFromCache(string audioClipId)
        {
            // Removing an uncached ID does nothing. Sources already playing the clip keep their
            // own reference to it.
            if (cachedAudioClips.ContainsKey(audioClipId))
            {
                cachedAudioClips.Remove(audioClipId);
            }
        }

        /// <summary>
        /// AudioClipのキャッシュを全削除
        /// </summary>
        public void RemoveAllAudioClipFromCache()
        {
            cachedAudioClips.Clear();
        }

        /// <summary>
        /// BGMをIDで再生する
        /// </summary>
        /// <param name="audioClipId">再生するオーディオクリップのID</param>
        /// <param name="fadeInSec">フェードの秒数</param>
        public void PlayBgm(string audioClipId, float fadeInSec = 0, float fadeOutSec = 0)
        {
            var audioClip = this.GetAudioClipFromCache(audioClipId);
            if (audioClip != null)
            {
                PlayBgm(audioClip, fadeInSec, fadeOutSec);
            }
            else
            {
                Debug.LogError("" + audioClipId + " is not cached.");
            }
        }

        /// <summary>
        /// BGMを再生する
        /// </summary>
        /// <param name="audioClip">再生するオーディオクリップ</param>
        /// <param name="fadeInSec">フェードの秒数</param>
        public void PlayBgm(AudioClip audioClip, float fadeInSec = 0, float fadeOutSec = 0)
        {
            if (audioClip == null)
            {
                return;
            }

            if (currentBgm != null)
            {
                // If the clip's name matches the current track, the method returns early, so
                // asking for the playing BGM neither restarts it nor applies the new fade values.
                // Two different clips with the same name count as the same track.
                if (currentBgm.Name == audioClip.name)
                {
                    return;
                }
            }

            if (currentBgm != null)
            {
                // フェードアウトしているかもしれないし、していないかもしれない
                currentBgm.Stop(fadeOutSec, OnCompleteStopBgm);
            }

            // The new Bgm adds its AudioSource to this object at the combined BGM volume, and
            // starts silent when fadeInSec is above 0. Example: fadeInSec 2 with fadeOutSec 1
            // gives a cross fade in which the old track is silent after 1 second and the new one
            // reaches full volume after 2.
            var bgm = new Bgm(audioClip, gameObject);
            bgm.SetVolume(GetBgmVolume());
            bgm.Play(fadeInSec);

            currentBgm = bgm;
            bgms.Add(bgm);
        }

        /// <summary>
        /// SEをIDで再生する
        /// </summary>
        /// <param name="audioClipId">オーディオクリップのID</param>
        /// <param name="isLoop">ループするか</param>
        public Se PlaySe(string audioClipId, bool isLoop = false)
        {
            var audioClip = this.GetAudioClipFromCache(audioClipId);
            if (audioClip != null)
            {
                return PlaySe(audioClip, isLoop);
            }
            else
            {
                Debug.LogError("" + audioClipId + " is not cached.");
                return null;
            }
        }

        /// <summary>
        /// SE を再生する
        /// </summary>
        /// <param name="audioClip">オーディオクリップ</param>
        /// <param name="isLoop">ループするか</param>
        /// <param name="audioSourceTarget">再生元</param>
        public Se PlaySe(AudioClip audioClip, bool isLoop = false, GameObject audioSourceTarget = null, float volumeRate = 1)
        {
            if (audioClip == null)
            {
                return null;
            }

            // 未設定の場合は自分の位置で再生させる
            var target = audioSourceTarget != null ? audioSourceTarget : this.gameObject;

            // The AudioSource is added to the target object and destroyed when the Se is disposed.
            var se = new Se(audioClip, target, isLoop);
            // volumeRate scales only this effect. Example: master 0.5, SE 0.8 and rate 0.5 give
            // 0.2. A later SetAudioVolume or SetBaseSeVolume resets the effect to the base product
            // without the rate.
            se.SetVolume(GetSeVolume() * volumeRate);
            soundEffects.Add(se);
            se.Play();

            // The coroutine waits while IsPlaying is true, so a looping effect stays in
            // soundEffects until Stop is called on it.
            StartCoroutine(SeDelayDispose(se, se.Length));

            return se;
        }

        /// <summary>
        /// The master volume multiplies both channels, and each setter pushes the new product to
        /// every live source at once.
        /// </summary>
        public void SetAudioVolume(float volume)
        {
            baseAudioVolume = volume;
            ApplyBgmVolume();
            ApplySeVolume();
        }

        public void SetBaseBgmVolume(float volume)
        {
            baseBgmVolume = volume;
            ApplyBgmVolume();
        }

        public void SetBaseSeVolume(float volume)
        {
            baseSeVolume = volume;
            ApplySeVolume();
        }

        private void ApplyBgmVolume()
        {
            bgms.ForEach(bgm => bgm.SetVolume(GetBgmVolume()));
        }

        private void ApplySeVolume()
        {
            soundEffects.ForEach(se => se.SetVolume(GetSeVolume()));
        }

        /// <summary>
        /// Example: master 0.5 and BGM 0.8 give 0.4. Values are not clamped here.
        /// </summary>
        private float GetBgmVolume()
        {
            return baseAudioVolume * baseBgmVolume;
        }

        private float GetSeVolume()
        {
            return baseAudioVolume * baseSeVolume;
        }

        /// <summary>
        /// Polls once per frame, so disposal runs on the first frame after the source stops,
        /// whether it ended on its own or through Se.Stop.
        /// </summary>
        private IEnumerator SeDelayDispose(Se soundEffect, float time)
        {
            while (soundEffect.IsPlaying)
            {
                yield return null;
            }
            soundEffect.Dispose();
            soundEffects.Remove(soundEffect);
        }

        /// <summary>
        /// Callback handed to Bgm.Stop. An override must still dispose the Bgm and remove it from
        /// bgms, or later volume changes and Update calls keep reaching it.
        /// </summary>
        protected virtual void OnCompleteStopBgm(Bgm bgm)
        {
            bgm.Dispose();
            bgms.Remove(bgm);
        }
    }

    /// <summary>
    /// Bgmクラス
    /// </summary>
    public class Bgm
    {
        public enum BgmStates
        {
            BeforePlay,   // 再生前
            FadeIn,       // フェードイン中
            Playing,      // 再生中
            FadeOut,      // フェードアウト中
            Stopped       // 再生が停止した
        }

        /// <summary>
        /// BeforePlay is also the state after a fade in completes. Update acts only on FadeIn and
        /// FadeOut.
        /// </summary>
        private BgmStates state = BgmStates.BeforePlay;

        private AudioSource audioSource;

        private Action<Bgm> onCompleteStop;

        private float currentFadeInTime;
        private float endFadeInTime;
        private float currentFadeOutTime;
        private float endFadeOutTime;

        /// <summary>
        /// Fade multiplier from 0 to 1, combined with bgmVolume in ApplyVolume, so a volume change
        /// during a fade keeps the fade's shape.
        /// </summary>
        private float normarizedVolumeForFade = 1;

        private float bgmVolume = 1;

        public Bgm(AudioClip audioClip, GameObject audioSourceTarget)
        {
            // With loop true, the track repeats until stopped. Calling Stop here leaves the source
            // idle until Play.
            audioSource = audioSourceTarget.AddComponent<AudioSource>();
            audioSource.clip = audioClip;
            audioSource.loop = true;
            audioSource.Stop();
        }

        public string Name
        {
            get
            {
                return audioSource.clip.name;
            }
        }
        public float Length
        {
            get
            {
                return audioSource.clip.length;
            }
        }

        public AudioClip AudioClip
        {
            get
            {
                // Returns null once Dispose has run.
                return audioSource != null ? audioSource.clip : null;
            }
        }

        public void Play(float fadeInSec = 0)
        {
            // A zero or negative fadeInSec plays at once, without touching the fade multiplier.
            state = (fadeInSec > 0 ? BgmStates.FadeIn : BgmStates.Playing);
            currentFadeInTime = 0;
            endFadeInTime = fadeInSec;

            if (state == BgmStates.FadeIn)
            {
                normarizedVolumeForFade = 0;
                ApplyVolume();
            }

            audioSource.Play();
        }

        public void Stop(float fadeOutSec = 0, Action<Bgm> onCompleteStop = null)
        {
            currentFadeOutTime = 0;
            endFadeOutTime = fadeOutSec;
            this.onCompleteStop = onCompleteStop;

            // A zero fadeOutSec stops immediately and calls the callback synchronously, so the
            // manager's OnCompleteStopBgm runs before Stop returns.
            state = (fadeOutSec > 0 ? BgmStates.FadeOut : BgmStates.Stopped);

            if (state == BgmStates.Stopped)
            {
                audioSource.Stop();
                if (onCompleteStop != null)
                {
                    this.onCompleteStop(this);
                }
            }
        }

        public void Pause()
        {
            this.audioSource.Pause();
        }

        public void UnPause()
        {
            this.audioSource.UnPause();
        }

        public void Update()
        {
            if (state == BgmStates.FadeIn)
            {
                // Unscaled time keeps fades moving while Time.timeScale is 0. Example: a 2 second
                // fade in is at 0.25 after 0.5 seconds. Lerp clamps, so the level never passes 1.
                currentFadeInTime += Time.unscaledDeltaTime;
                normarizedVolumeForFade = Mathf.Lerp(0, 1, currentFadeInTime / endFadeInTime);
                ApplyVolume();
                if (normarizedVolumeForFade >= 1)
                {
                    state = BgmStates.BeforePlay;
                }
            }
            else if (state == BgmStates.FadeOut)
            {
                // Example: a 1 second fade out that starts while a fade in is at 0.3 holds 0.3
                // until the ramp drops below it at about 0.7 seconds, then reaches 0 at 1 second.
                currentFadeOutTime += Time.unscaledDeltaTime;
                // Never above the level the fade out started from, such as a fade in's partial level.
                normarizedVolumeForFade = Mathf.Min(normarizedVolumeForFade, Mathf.Lerp(1, 0, currentFadeOutTime / endFadeOutTime));
                ApplyVolume();
                if (normarizedVolumeForFade <= 0)
                {
                    state = BgmStates.Stopped;
                    // The callback runs after the source stops. Through the manager, it disposes
                    // this Bgm and removes it from bgms during the backward loop in Update.
                    audioSource.Stop();

                    if (onCompleteStop != null)
                    {
                        onCompleteStop(this);
                    }
                }
            }
        }

        public void SetVolume(float volume)
        {
            bgmVolume = volume;
            ApplyVolume();
        }

        /// <summary>
        /// Sets the fade multiplier directly. During FadeIn the next Update overwrites it, and
        /// during FadeOut the next Update caps it.
        /// </summary>
        public void SetFadingVolume(float volume)
        {
            normarizedVolumeForFade = volume;
            ApplyVolume();
        }

        private void ApplyVolume()
        {
            audioSource.volume = bgmVolume * normarizedVolumeForFade;
        }

        public void Dispose()
        {
            audioSource.clip = null;
            // Destroy removes the component at the end of the frame, and the callback reference is
            // dropped along with the source.
            UnityEngine.Object.Destroy(audioSource);
            audioSource = null;
            onCompleteStop = null;
        }
    }

    /// <summary>
    /// Seクラス
    /// </summary>
    public class Se
    {
        private AudioSource audioSource;

        public Se(AudioClip audioClip, GameObject audioSourceTarget, bool isLoop = false)
        {
            // Each Se owns one AudioSource on its target, and Dispose destroys it.
            audioSource = audioSourceTarget.AddComponent<AudioSource>();
            audioSource.clip = audioClip;
            audioSource.loop = isLoop;
            audioSource.Stop();
        }

        public bool IsPlaying
        {
            // Also false after Dispose. This is the condition the manager's dispose coroutine
            // waits on.
            get { return audioSource != null && audioSource.isPlaying; }
        }
        public string Name
        {
            get
            {
                return audioSource.clip.name;
            }
        }
        public float Length
        {
            get
            {
                return audioSource.clip.length;
            }
        }

        public void Play()
        {
            audioSource.Play();
        }

        public void Stop()
        {
            audioSource.Stop();
        }

        public void SetVolume(float volume)
        {
            // Overwrites any earlier level. The manager includes volumeRate only on first play.
            audioSource.volume = volume;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(audioSource);
            audioSource = null;
        }
    }
}
