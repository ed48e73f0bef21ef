using UnityEngine;

namespace Milarel.LocalSaveData.Data
{
    /// <summary>
    /// ユーザ情報
    /// </summary>
    public class UserConfig : SaveData
    {
        [SerializeField]
        private float bgmVolume;

        [SerializeField]
        private float seVolume;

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
