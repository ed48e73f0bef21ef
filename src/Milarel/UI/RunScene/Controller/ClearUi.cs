/*
 * Animated clear-screen UI with no behavior of its own. Awake does nothing, and destroy only
 * defers to the base class.
 */
using RenmeTra.UI;
using UnityEngine;

namespace Milarel.UI.RunScene.Controller
{
    public class ClearUi : AnimatorUiBase
    {

        

        // Use this for initialization
        protected override void OnAwakeUI()
        {
            
        }

        protected override void OnDestroyUI()
        {
            base.OnDestroyUI();
        }
    }
}
