/*
 * Plays background music loaded through a resource loader on top of the AudioManager base. A
 * single instance is found or created on demand. An asset bundle loader must be handed over
 * through AcceptAssetBundleLoader before PlayBgmByUri is called. Each new play request cancels the
 * load still pending from the previous one.
 */
using System;
using UnityEngine;
using RenmeTra.Audio;
using RenmeTra.ResourceLoader;

namespace Milarel.Audio
{
    public class MilarelAudioManager : AudioManager
    {
        private static MilarelAudioManager instance = null;
        private ResourceLoader acceptedResourceLoader = null;
        private ResourceLoader.LoadingInfo currentLoadingBgmInfo = null;


        /// <summary>
        /// Only a newly created instance gets Initialize here; an instance already in the scene is
        /// returned as found.
        /// </summary>
        public static MilarelAudioManager GetInstance()
        {
            if (instance == null)
            {
                instance = FindObjectOfType(
                        typeof(MilarelAudioManager)
                    ) as MilarelAudioManager;
                if (instance == null)
                {
                    GameObject managerObj = new GameObject();
                    managerObj.name = "MilarelAudioManager";
                    instance = managerObj.AddComponent(typeof(MilarelAudioManager))
                            as MilarelAudioManager;
                    instance.Initialize();
                }
            }
            return instance;
        }

        public static bool ExistsInstance()
        {
            return (instance != null);
        }

        public void AcceptAssetBundleLoader(AssetBundleLoader assetBundleLoader)
        {
            if (acceptedResourceLoader == null)
            {
                acceptedResourceLoader = gameObject.AddComponent<ResourceLoader>();
            }
            acceptedResourceLoader.AcceptAssetBundleLoader(assetBundleLoader);
        }

        /// <summary>
        /// Requires AcceptAssetBundleLoader to have run, since the loader is used without a null
        /// check. When the load yields no clips, nothing plays and onBeginPlay is not called.
        /// Otherwise the first clip plays, and onBeginPlay runs after PlayBgm.
        /// </summary>
        public void PlayBgmByUri(string bgmUri, Action onBeginPlay = null, float fadeInSec = 0.5f, float fadeOutSec = 0.5f)
        {
            // Cancelling first means that after several quick calls, only the last requested track
            // plays.
            CancelCurrentLoadingBgm();

            currentLoadingBgmInfo = acceptedResourceLoader.Load<AudioClip>(bgmUri, (clips, userData) =>
            {
                if ((clips != null) && (clips.Length > 0))
                {
                    acceptedResourceLoader.Unload(bgmUri, false);
                    PlayBgm(clips[0] as AudioClip, fadeInSec, fadeOutSec);
                    if (onBeginPlay != null)
                    {
                        onBeginPlay();
                    }
                }
            }, null);
        }

        public void StopBgm(float fadeOutSec = 0.5f)
        {
            StopCurrentBgm(fadeOutSec);
        }

        private void CancelCurrentLoadingBgm()
        {
            if (currentLoadingBgmInfo != null)
            {
                currentLoadingBgmInfo.Cancel();

                if (acceptedResourceLoader != null)
                {
                    // Unloads by the URI of the cancelled request, which can differ from the one
                    // about to load.
                    acceptedResourceLoader.Unload(currentLoadingBgmInfo.Uri.ToString(), false);
                }

                currentLoadingBgmInfo = null;
            }
        }

        public void Dispose()
        {
            if (acceptedResourceLoader != null)
            {
                acceptedResourceLoader.CancelLoadAll();
            }
            if(acceptedResourceLoader != null)
            {
                acceptedResourceLoader.Dispose();
            }
        }
    }
}
