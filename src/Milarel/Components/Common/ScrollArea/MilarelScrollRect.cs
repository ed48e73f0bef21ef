/*
 * ScrollRect that lets other code take over mouse-wheel input: while any handler is subscribed to
 * OnScrollEvent, wheel events go only to the handlers and the built-in scrolling is skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Milarel.Components.Common.ScrollArea
{
    public class MilarelScrollRect : ScrollRect
    {
        /// <summary>
        /// マウスホイールのスクロールイベント
        /// </summary>
        public event Action<PointerEventData> OnScrollEvent;

        public override void OnScroll(PointerEventData data)
        {
            if (this.OnScrollEvent != null)
            {
                this.OnScrollEvent(data);
            }
            else
            {
                base.OnScroll(data);
            }
        }
    }
}
