/*
 * Debug screen that turns four button clicks into a single OnClickButtonEvent carrying a
 * ButtonTypes value. The clear and delete work itself is left to the subscriber. Listeners are
 * added in OnAwakeUI and removed in OnDestroyUI.
 */
using System;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.DebugScene
{
    public class DebugUi : AnimatorUiBase
    {
        [SerializeField] private Button backButton  = null;
        [SerializeField] private Button trialClearButton  = null;
        [SerializeField] private Button marathonClearButton  = null;
        [SerializeField] private Button deleteSaveDataButton  = null;

        public event Action<ButtonTypes> OnClickButtonEvent;

        protected override void OnAwakeUI()
        {
            // Each handler checks for subscribers at click time, so a click made before anyone
            // subscribes is silently dropped.
            backButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.Back);
                }
            });
            
            trialClearButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.ClearTrial);
                }
            });

            marathonClearButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.ClearMarathon);
                }
            });

            deleteSaveDataButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.DeleteSave);
                }
            });
        }
        

        protected override void OnDestroyUI()
        {
            // RemoveAllListeners clears every runtime listener on these buttons, not only the ones
            // added in OnAwakeUI.
            backButton.onClick.RemoveAllListeners();
            trialClearButton.onClick.RemoveAllListeners();
            marathonClearButton.onClick.RemoveAllListeners();
            deleteSaveDataButton.onClick.RemoveAllListeners();

            base.OnDestroyUI();
        }


        /// <summary>
        /// Each value corresponds to exactly one button wired in OnAwakeUI.
        /// </summary>
        public enum ButtonTypes
        {
            Back,
            ClearTrial,
            ClearMarathon,
            DeleteSave,
        }


    }
}
