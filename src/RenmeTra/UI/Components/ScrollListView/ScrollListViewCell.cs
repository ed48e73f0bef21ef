/*
 * Base view for one list row. The list sets IsActiveCell to mark a pooled view as in use, and
 * calls Show, Hide and the two data hooks when it binds or releases the view; subclasses override
 * these.
 */
using UnityEngine;

namespace RenmeTra.UI.Components.ScrollListView {
    public class ScrollListViewCell : MonoBehaviour {
        private RectTransform rectTransform;

        /// <summary>
        /// Looks up the RectTransform on first access and reuses it afterwards.
        /// </summary>
        public RectTransform RectTransform => rectTransform ??  (rectTransform = GetComponent<RectTransform>());

        public bool IsActiveCell { get; set; }

        public virtual void Show() {
            if (gameObject != null) {
                gameObject.SetActive(true);
            }
        }

        public virtual void Hide() {
            if (gameObject != null) {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Called when Active Cell.
        /// </summary>
        /// <param name="cellData"></param>
        public virtual void OnActiveCell(object cellData) {
        }

        /// <summary>
        /// Called when InActive Cell.
        /// </summary>
        /// <param name="cellData"></param>
        public virtual void OnInActiveCell(object cellData) {
        }
    }
}
