/*
 * Edits BGM and SE volume with two sliders, mirrors each slider value onto an image-number
 * display, and reports button presses and slider changes through events. AcceptConfigData loads
 * stored volumes into the sliders scaled by 100. After that, every slider change refreshes both
 * displays and raises OnValueChangedEvent, and subscribers read the new values back through
 * BgmVolumeValue and SeVolumeValue. Listeners attached in OnAwakeUI are removed in OnDestroyUI.
 */
using System;
using Milarel.Components.Common.Graphic.ImageNumber;
using Milarel.LocalSaveData.Data;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.ConfigScene
{
    public class ConfigUi : AnimatorUiBase
    {
        [SerializeField] private Button backButton  = null;
        [SerializeField] private Button deleteSaveDataButton  = null;
        [SerializeField] private ImageNumber bgmVolumeImageNumber = null;
        [SerializeField] private ImageNumber seVolumeImageNumber = null;
        [SerializeField] private Slider bgmVolumeSlider = null;
        [SerializeField] private Slider seVolumeSlider = null;

        public event Action<ButtonTypes> OnClickButtonEvent;
        public event Action OnValueChangedEvent;

        /// <summary>
        /// Returns the raw slider value on the 100-times scale, so dividing by 100 undoes the
        /// scaling applied in AcceptConfigData.
        /// </summary>
        public float BgmVolumeValue { get { return bgmVolumeSlider.value; } }
        public float SeVolumeValue { get { return seVolumeSlider.value; } }
        

        public void AcceptConfigData(UserConfig userConfig)
        {
            // A stored 0.5 becomes a slider value of 50. Unity's slider setter raises
            // onValueChanged when the value actually changes, so after awake this also fires
            // OnValueChangedEvent.
            bgmVolumeSlider.value = userConfig.BgmVolume * 100f;
            seVolumeSlider.value = userConfig.SeVolume * 100f;

            // Called explicitly because the slider raises no change event when the loaded value
            // equals the current one, which would leave the displays showing stale text.
            AdjustVolumeValues();
        }

        protected override void OnAwakeUI()
        {
            backButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.Back);
                }
            });
            
            deleteSaveDataButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.DeleteSaveData);
                }
            });


            // Each slider's handler refreshes both displays, not only its own, through one shared
            // method.
            bgmVolumeSlider.onValueChanged.AddListener(x =>
            {
                AdjustVolumeValues();
                if (OnValueChangedEvent != null)
                {
                    OnValueChangedEvent();
                }
            });

            seVolumeSlider.onValueChanged.AddListener(x =>
            {
                AdjustVolumeValues();
                if (OnValueChangedEvent != null)
                {
                    OnValueChangedEvent();
                }
            });

        }

        private void AdjustVolumeValues()
        {
            // Invariant culture keeps a dot as the decimal separator on any device locale. A whole
            // value such as 50 prints as "50".
            bgmVolumeImageNumber.text = bgmVolumeSlider.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            seVolumeImageNumber.text = seVolumeSlider.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        

        protected override void OnDestroyUI()
        {
            backButton.onClick.RemoveAllListeners();

            deleteSaveDataButton.onClick.RemoveAllListeners();

            // RemoveAllListeners drops every runtime listener on these sliders, including any
            // added by other code.
            bgmVolumeSlider.onValueChanged.RemoveAllListeners();
            seVolumeSlider.onValueChanged.RemoveAllListeners();

            base.OnDestroyUI();
        }


        /// <summary>
        /// Passed to OnClickButtonEvent so one handler can tell which button was pressed.
        /// </summary>
        public enum ButtonTypes
        {
            Back,
            DeleteSaveData,
        }


    }
}
