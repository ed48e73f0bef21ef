/*
 * On-screen jump button that swaps between normal and pressed visuals and reports Down and Up
 * through OnButtonEvent. It tracks one pointer at a time: the first pointer down claims the
 * button, later downs are ignored, and only the release of that same pointer ends the press.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Milarel.UI.RunScene.Controller
{
    public class JumpButtonInController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum EventTypes
        {
            Up,
            Down
        }

        public event Action<EventTypes> OnButtonEvent;
        

        [SerializeField] private GameObject whenNormal = null;
        [SerializeField] private GameObject whenPointerDown = null;

        private bool isPressed;
        /// <summary>
        /// Id of the pointer that claimed the button. It is meaningful only while isPressed is
        /// true.
        /// </summary>
        private int currentPointerId;

        void Awake()
        {
            Normal();
        }

        private void Normal()
        {
            whenNormal.gameObject.SetActive(true);
            whenPointerDown.gameObject.SetActive(false);
        }

        private void PointerDown()
        {
            whenNormal.gameObject.SetActive(false);
            whenPointerDown.gameObject.SetActive(true);
        }
        
        
        public void OnPointerDown(PointerEventData eventData)
        {
            // A second finger touching down while the button is held is ignored, so every Down is
            // matched by exactly one Up.
            if (isPressed)
            {
                return;
            }

            isPressed = true;
            currentPointerId = eventData.pointerId;

            PointerDown();

            if ( OnButtonEvent != null )
            {
                OnButtonEvent(EventTypes.Down);
            }
            

        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // A release from a different pointer is ignored. For example, finger 1 lifting while
            // finger 0 holds keeps the press active.
            if (isPressed && currentPointerId == eventData.pointerId)
            {
                Normal();
                if (OnButtonEvent != null)
                {
                    OnButtonEvent(EventTypes.Up);
                }
                isPressed = false;
            }
        }
        

        private void OnDestroy()
        {
            // Clears all subscribers so the destroyed button keeps no references to them.
            OnButtonEvent = null;
        }

    }
}
