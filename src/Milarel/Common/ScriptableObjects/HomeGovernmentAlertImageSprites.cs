/*
 * ScriptableObject holding an inspector-set list that pairs integer position statuses with
 * sprites, looked up by status for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Milarel.Common.ScriptableObjects
{
    /// <summary>
    /// 選挙ホーム画面 国家の同盟構造 アラート表示用 Sprite SO
    /// </summary>
    public class HomeGovernmentAlertImageSprites : ScriptableObject
    {
        [Serializable]
        public class AlertImageInfo
        {
            public int PositionStatus;
            public Sprite sprite;
        }

        [SerializeField] private List<AlertImageInfo> sprites;

        public Sprite GetDisplaySprite (int positionStatus)
        {
            // With duplicate statuses the earliest list entry wins; no match, or a match with no
            // sprite assigned, returns null.
            AlertImageInfo alertImageInfo = this.sprites.FirstOrDefault (icon => icon.PositionStatus == positionStatus);
            return alertImageInfo != null ? alertImageInfo.sprite : null;
        }
    }
}
