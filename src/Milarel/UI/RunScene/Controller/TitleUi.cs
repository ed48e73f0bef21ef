/*
 * Title screen panel that turns each of its serialized buttons into one OnClickStartEvent carrying
 * a ButtonTypes value, so a listener handles every choice in a single handler and switches on the
 * value. OnAwakeUI wires the click listeners and OnDestroyUI removes them along with every event
 * subscriber. Apart from clicks, the panel has three setters that show or hide the debug button
 * and the lock overlays on the two unlockable modes.
 */
using System;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.RunScene.Controller
{
    public class TitleUi : AnimatorUiBase
    {
        /// <summary>
        /// Value passed to OnClickStartEvent. Pt1, Pt2 and Pt3 come from titleButton, titleButton2
        /// and titleButton3, and Debug comes from debugButton. Every other value comes from the
        /// button with the matching name. Nothing in this class depends on the numeric order of the
        /// members.
        /// </summary>
        public enum ButtonTypes
        {
            Pt1,
            Pt2,
            Pt3,
            TrialButton,
            TrainingButton,
            MarathonButton,
            OneSecondsRunButton,
            TenSecondsClockButton,
            ConfigButton,
            HelpButton,
            Debug
        }

        [SerializeField]
        private Button titleButton;

        [SerializeField]
        private Button titleButton2;

        [SerializeField]
        private Button titleButton3;

        [SerializeField]
        private Button configButton;

        [SerializeField]
        private Button helpButton;

        [SerializeField]
        private Button trialButton;

        [SerializeField]
        private Button trainingButton;

        [SerializeField]
        private Button marathonButton;

        [SerializeField]
        private Button oneSecondsRunButton;
        
        [SerializeField]
        private Button tenSecondsClockButton;
        
        [SerializeField]
        private Button debugButton;
        
        /// <summary>
        /// Overlay over the one-second run button while that mode is locked. Only the overlay is
        /// toggled, so the button keeps its click listener and still raises the event.
        /// </summary>
        [SerializeField]
        private Image oneSecondsRunLockedImage;
        
        [SerializeField]
        private Image tenSecondsClockLockedImage;
        
        /// <summary>
        /// Raised with the type of whichever button was clicked. OnDestroyUI sets it to null, which
        /// drops every subscriber at once.
        /// </summary>
        public event Action<ButtonTypes> OnClickStartEvent;

        /// <summary>
        /// Each listener checks the event for null because a click can arrive before any handler
        /// subscribes, and raising a null event would throw NullReferenceException. Each lambda
        /// captures a fixed ButtonTypes value, so the mapping from button to value lives only here.
        /// </summary>
        protected override void OnAwakeUI()
        {
            this.titleButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.Pt1);
                }
            });
            this.titleButton2.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.Pt2);
                }
            });
            this.titleButton3.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.Pt3);
                }
            });
            
            this.trialButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.TrialButton);
                }
            });
            this.trainingButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.TrainingButton);
                }
            });
            this.marathonButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.MarathonButton);
                }
            });
            this.oneSecondsRunButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.OneSecondsRunButton);
                }
            });
            
            
            this.tenSecondsClockButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.TenSecondsClockButton);
                }
            });

            this.debugButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.Debug);
                }
            });

            this.configButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.ConfigButton);
                }
            });
            this.helpButton.onClick.AddListener(() =>
            {
                if (this.OnClickStartEvent != null)
                {
                    this.OnClickStartEvent(ButtonTypes.HelpButton);
                }
            });
        }

        /// <summary>
        /// Shows or hides the whole debug button object. While it is hidden, the Debug value cannot
        /// come from a click.
        /// </summary>
        public void DebugButtonEnabled(bool enable)
        {
            this.debugButton.gameObject.SetActive(enable);
        }
        
        /// <summary>
        /// The flag is inverted: passing true for unlocked hides the lock overlay, and passing
        /// false shows it.
        /// </summary>
        public void AcceptOneSecondRunUnlocked(bool unlocked)
        {
            this.oneSecondsRunLockedImage.gameObject.SetActive(!unlocked);
        }

        /// <summary>
        /// Applies the same inversion to tenSecondsClockLockedImage.
        /// </summary>
        public void AcceptStopwatchRunUnlocked(bool unlocked)
        {
            this.tenSecondsClockLockedImage.gameObject.SetActive(!unlocked);
        }

        /// <summary>
        /// Subscribers are dropped first so that no handler runs from a click during teardown. Then
        /// every listener added in OnAwakeUI is removed before the base class hook runs.
        /// </summary>
        protected override void OnDestroyUI()
        {
            this.OnClickStartEvent = null;
            this.titleButton.onClick.RemoveAllListeners();
            this.titleButton2.onClick.RemoveAllListeners();
            this.titleButton3.onClick.RemoveAllListeners();
            this.trialButton.onClick.RemoveAllListeners();
            this.trainingButton.onClick.RemoveAllListeners();
            this.marathonButton.onClick.RemoveAllListeners();
            this.oneSecondsRunButton.onClick.RemoveAllListeners();
            this.tenSecondsClockButton.onClick.RemoveAllListeners();
            this.debugButton.onClick.RemoveAllListeners();
            this.configButton.onClick.RemoveAllListeners();
            this.helpButton.onClick.RemoveAllListeners();
            base.OnDestroyUI();
        }
    }
}
