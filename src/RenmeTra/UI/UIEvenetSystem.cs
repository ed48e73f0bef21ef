/*
 * Creates a GameObject holding an EventSystem and a StandaloneInputModule, both configured once by
 * Create. The drag threshold is derived from screen density, so a drag starts after a fixed
 * physical distance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenmeTra.UI
{
    public class UIEvenetSystem : MonoBehaviour
    {
        /// <summary> Event System </summary>
        public EventSystem EventSystem { get; private set; }
        /// <summary> Input Module </summary>
        public StandaloneInputModule InputModule { get; private set; }

        /// <summary>
        /// Event System、Input Moduleの生成
        /// </summary>
        public static UIEvenetSystem Create()
        {
            GameObject obj = new GameObject("UIEventSystem");
            var eventSystem = obj.AddComponent<UIEvenetSystem>();

            eventSystem.Initialize();

            return eventSystem;
        }

        private void Initialize()
        {
            // eventsystem
            EventSystem = gameObject.AddComponent<EventSystem>();
            EventSystem.firstSelectedGameObject = null;
            EventSystem.sendNavigationEvents = true;

            float defaultDpi = Screen.dpi;
            // Screen.dpi is 0 when the platform cannot report it, so 96 is used as a fallback.
            if (defaultDpi <= 0.0f)
            {
                defaultDpi = 96.0f;
            }

            // dpi / 25.4 is pixels per millimetre, so the threshold is about 2 mm; at 96 dpi, 3.78
            // times 2 is 7.56, which rounds to 8 pixels.
            float dragThreshold = defaultDpi / 25.4f;
            EventSystem.pixelDragThreshold = System.Convert.ToInt32(dragThreshold * 2.0f);

            // standalone Input Module
            InputModule = gameObject.AddComponent<StandaloneInputModule>();
            InputModule.inputActionsPerSecond = 10.0f;
            InputModule.repeatDelay = 0.5f;
            InputModule.forceModuleActive = false;
        }
    }
}
