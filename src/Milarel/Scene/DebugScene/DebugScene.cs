using UnityEngine;

namespace Milarel.Scene.DebugScene
{
    public class DebugScene : Milarel.Common.MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/DebugScene";

        [SerializeField] private Milarel.UI.DebugScene.DebugUi debugUiPrefab;

        private Milarel.UI.DebugScene.DebugUi debugUi;

        
#region State
        /// <summary>
        /// No behavior yet; these states are still referenced by name in the scene flow.
        /// </summary>
        public class IdleState : Milarel.Common.MilarelSceneStateBase
        {
            
        }

        public class InitializeState : Milarel.Common.MilarelSceneStateBase
        {
            
        }
#endregion
    }
}
