/*
 * Scene for a gyro debug screen with one state that builds the gyro debug UI once, opens it, fades
 * in and sends Next.
 */
using System;
using Milarel.Common;
using Milarel.UI.GyroDebugScene;
using RenmeTra.UI;
using UnityEngine;

namespace Milarel.Scene.GyroDebugScene
{
    public class GyroDebugScene : MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/GyroDebugScene";
        
        [SerializeField] private Milarel.UI.GyroDebugScene.GyroDebugUi GyroDebugUiPrefab;
        private GyroDebugUi GyroDebugUi;
        
        #region State
        public class InitializeState : MilarelSceneStateBase
        {
            private GyroDebugScene scene;

            public override void OnEnterState(object parameter)
            {
                scene = GetScene<GyroDebugScene>();
                
                // The UI is instantiated only on the first entry, and later entries reopen the
                // same instance. It is opened here, and the fade-in starts before Next is sent.
                if (this.scene.GyroDebugUi == null)
                {
                    this.scene.GyroDebugUi = UnityEngine.Object.Instantiate(this.scene.GyroDebugUiPrefab);
                    this.scene.AddUI(this.scene.GyroDebugUi, MilarelUICanvas.InContentLayers.ContentLayer);
                }
                this.scene.GyroDebugUi.Open();
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn();
                this.scene.SendEvent("Next");
            }

            public override void OnExitState()
            {
                
            }
        }
        #endregion
    }
}
