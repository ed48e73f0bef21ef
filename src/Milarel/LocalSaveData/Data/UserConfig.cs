/*
 * Saved user settings holding BGM and sound effect volumes, both defaulting to 1; Save passes this
 * object to the SaveData save routine, and nothing extra happens after loading.
 */
using UnityEngine;

namespace Milarel.LocalSaveData.Data
{
    /// <summary>
    /// ユーザ情報
    /// </summary>
    public class UserConfig : SaveData
    {
        [SerializeField]
        private float bgmVolume = 1f;

        [SerializeField]
        private float seVolume = 1f;

        public float BgmVolume
        {
            get => bgmVolume;
            set => bgmVolume = value;
        }

        public float SeVolume
        {
            get => seVolume;
            set => seVolume = value;
        }

        protected override void OnLoaded()
        {
            
        }

        public override void Save()
        {
            Save(this);
        }
    }
}
