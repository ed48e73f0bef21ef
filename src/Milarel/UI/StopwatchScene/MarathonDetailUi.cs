/*
 * Marathon detail screen that shows a best time, a death count, a cleared badge and a course-range
 * description, and reports Back and Play presses through OnClickButtonEvent. AcceptDatas fills
 * every display from one score record and can be called again to refresh it. Button listeners
 * exist from OnAwakeUI until OnDestroyUI.
 */
using System;
using Milarel.Components.Common.Graphic.ImageNumber;
using static Milarel.LocalSaveData.Data.UserScore;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.StopwatchScene
{
    public class MarathonDetailUi : AnimatorUiBase
    {
        [SerializeField] private Button backButton  = null;
        [SerializeField] private Button playButton  = null;
        [SerializeField] private ImageNumber bestTimeText = null;
        [SerializeField] private ImageNumber deadCountText = null;
        [SerializeField] private Image clearedImage = null;
        [SerializeField] private Text descriptionText = null;

        public event Action<ButtonTypes> OnClickButtonEvent;

        protected override void OnAwakeUI()
        {
            backButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.Back);
                }
            });
            
            playButton.onClick.AddListener(()=>
            {
                if (OnClickButtonEvent != null)
                {
                    OnClickButtonEvent(ButtonTypes.Play);
                }
            });

        }
        
        public void AcceptDatas(MarathonScoreData scoreData, string beginCourseName, string finishCourseName)
        {
            // Caps that keep the displayed numbers to four integer digits.
            var bestTimeMaxValue = 9999.99f;
            var deadCountMaxValue = 9999;

            // A best time of zero or less counts as no record and is shown as a dash.
            if ( scoreData.BestTime > 0f )
            {
                bestTimeText.text = scoreData.BestTime.ToString("n2") + " seconds";
                // Overwrites the line above with a capped version. A time of 12345.6 shows
                // "9999.99 seconds", and 83.456 shows "83.46 seconds"; the n2 format also adds
                // group separators.
                bestTimeText.text = scoreData.BestTime > bestTimeMaxValue ? bestTimeMaxValue + " seconds" : scoreData.BestTime.ToString("n2") + " seconds";
            }
            else
            {
                bestTimeText.text = "-";
            }

            // A count above 9999 is shown as 9999. Concatenating with an empty string turns the
            // int into text.
            deadCountText.text = scoreData.DeadCount > deadCountMaxValue ? deadCountMaxValue + "" : scoreData.DeadCount + "";
            clearedImage.gameObject.SetActive(scoreData.Cleared);
            
            // The two course names are joined with a tilde inside the description.
            descriptionText.text = "COURSE " + beginCourseName + "~" + finishCourseName + "を連結プレイ!";
            
        }

        protected override void OnDestroyUI()
        {
            backButton.onClick.RemoveAllListeners();
            playButton.onClick.RemoveAllListeners();

            base.OnDestroyUI();
        }


        public enum ButtonTypes
        {
            Back,
            Play
        }


    }
}
