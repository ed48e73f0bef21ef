/*
 * Runs the settings screen as a set of states. InitializeState prepares the settings UI from the
 * saved user config. IdleState applies volume changes live and handles Back and delete-save.
 * DeleteSaveConfirmState asks before deleting, and CompleteDeleteSaveState deletes the scores and
 * reboots. Volumes are the UI's 0 to 100 values scaled to 0 to 1, and they are written to the user
 * config only when leaving, on the way back to the title or before the reboot. All states share
 * the scene's single settings UI.
 */
using System;
using Milarel.LocalSaveData.Data;
using Milarel.UI.Common.Dialog;
using Milarel.UI.ConfigScene;
using RenmeTra.UI;
using UnityEngine;

namespace Milarel.Scene.ConfigScene
{
    public class ConfigScene : Milarel.Common.MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/ConfigScene";

        /// <summary>
        /// Prefab that InitializeState instantiates once into configUi.
        /// </summary>
        [SerializeField] private ConfigUi configUiPrefab;

        private ConfigUi configUi;


        #region Method
        /// <summary>
        /// Scales the UI's 0 to 100 value to 0 to 1 and clamps it: 50 gives 0.5, 150 gives 1 and
        /// -10 gives 0.
        /// </summary>
        private float GetConfigSeVolume()
        {
            var seVolume = configUi.SeVolumeValue / 100f;

            if (seVolume < 0f)
            {
                seVolume = 0f;
            }
            else if (seVolume > 1f)
            {
                seVolume = 1f;
            }
            
            return seVolume;
        }
        
        /// <summary>
        /// Same scaling and clamping as the SE volume, applied to BGM.
        /// </summary>
        private float GetConfigBgmVolume()
        {
            var bgmVolume = configUi.BgmVolumeValue / 100f;

            if (bgmVolume < 0f)
            {
                bgmVolume = 0f;
            }
            else if (bgmVolume > 1f)
            {
                bgmVolume = 1f;
            }
            
            return bgmVolume;
        }

        /// <summary>
        /// Copies both clamped volumes into the shared user config and saves it. The values pushed
        /// to the audio manager while sliding are not read here.
        /// </summary>
        private void SaveConfig()
        {
            MilarelGameFacilitator.userConfigData.BgmVolume = GetConfigBgmVolume();
            MilarelGameFacilitator.userConfigData.SeVolume = GetConfigSeVolume();

            MilarelGameFacilitator.userConfigData.Save();
        }
        #endregion
        
        #region State
        
        public class CompleteDeleteSaveState : Milarel.Common.MilarelSceneStateBase
        {
            private ConfigScene scene;
            private UI.Common.Dialog.MessageDialogUI dialogUi;

            /// <summary>
            /// Deletes the saved scores as soon as the state is entered, before the dialog appears,
            /// so the data is gone whatever the user does next.
            /// </summary>
            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<ConfigScene>();
                DeleteUserScore();
                // The dialog is built once per state instance and reused on later entries, while
                // the click handler is added on every entry.
                if (this.dialogUi == null)
                {
                    string simpleMessage = "セーブデータを削除しました";
                    
                    this.dialogUi = this.scene.MilarelGameFacilitator.CreateMessageDialogUI("Complete", simpleMessage);
                    this.scene.AddUI(this.dialogUi, RenmeTra.UI.UICanvas.Layers.ForegroundLayer);
                }
                this.dialogUi.OnClickButtonEvent += OnClickButton;
                this.dialogUi.Open();
            }

            private void DeleteUserScore()
            {
                LocalSaveData.SaveData.Delete<UserScore>();
                // Also drops the in-memory scores, so the facilitator does not keep the deleted
                // data.
                this.scene.MilarelGameFacilitator.userScoreData = null;
            }

            /// <summary>
            /// Only Ok is acted on; the config is saved and the game rebooted after the fade out
            /// has finished.
            /// </summary>
            private void OnClickButton(DialogUi.ButtonTypes buttonType)
            {
                switch (buttonType)
                {
                    case DialogUi.ButtonTypes.Ok:
                        ClearEvents();
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        this.dialogUi.Close();
                        this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                        {
                            this.scene.SaveConfig();
                            this.scene.MilarelGameFacilitator.ReBoot();
                        });
                        break;
                }
            }
            
            private void ClearEvents()
            {
                this.dialogUi.OnClickButtonEvent -= OnClickButton;
            }
            
            public override void OnExitState()
            {
                
            }

        }
        
        public class DeleteSaveConfirmState : Milarel.Common.MilarelSceneStateBase
        {
            private ConfigScene scene;
            private UI.Common.Dialog.CancelableMessageDialogUI dialogUi;

            /// <summary>
            /// Same reuse pattern as the completion dialog: built once, with the handler added on
            /// each entry and removed on a click.
            /// </summary>
            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<ConfigScene>();
                if (this.dialogUi == null)
                {
                    string simpleMessage = "セーブデータを削除してもよろしいですか";
                    
                    this.dialogUi = this.scene.MilarelGameFacilitator.CreateCancelableMessageDialogUI("Alert", simpleMessage);
                    this.scene.AddUI(this.dialogUi, RenmeTra.UI.UICanvas.Layers.ForegroundLayer);
                }
                this.dialogUi.OnClickButtonEvent += OnClickButton;
                this.dialogUi.Open();
            }

            /// <summary>
            /// Ok and Cancel each unsubscribe, play their sound, close the dialog and send an event
            /// named after the button. Other button types are ignored and leave the handler
            /// attached.
            /// </summary>
            private void OnClickButton(DialogUi.ButtonTypes buttonType)
            {
                switch (buttonType)
                {
                    case DialogUi.ButtonTypes.Ok:
                        ClearEvents();
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        this.dialogUi.Close();
                        this.scene.SendEvent("Ok");
                        break;
                    case DialogUi.ButtonTypes.Cancel:
                        ClearEvents();
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        this.dialogUi.Close();
                        this.scene.SendEvent("Cancel");
                        break;
                }
            }

            private void ClearEvents()
            {
                this.dialogUi.OnClickButtonEvent -= OnClickButton;
            }
            
            public override void OnExitState()
            {
                
            }
            
        }

        public class IdleState : Milarel.Common.MilarelSceneStateBase
        {
            private ConfigScene scene;

            /// <summary>
            /// Subscribes on every entry. ClearEvents removes both handlers before leaving, so
            /// re-entering does not attach them twice.
            /// </summary>
            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<ConfigScene>();
                
                this.scene.configUi.OnClickButtonEvent += OnClickButton;
                this.scene.configUi.OnValueChangedEvent += OnValueChanged;

                this.scene.configUi.Open();
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn();
            }

            void OnClickButton(ConfigUi.ButtonTypes buttonType)
            {
                // Unsubscribing at once stops further clicks and slider moves while the chosen
                // action runs. BackToTitle unsubscribes again, which does nothing for delegates
                // already removed.
                ClearEvents();
                
                switch (buttonType)
                {
                    case ConfigUi.ButtonTypes.Back:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        BackToTitle();
                        break;
                    case ConfigUi.ButtonTypes.DeleteSaveData:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        this.scene.SendEvent("DeleteSaveData");
                        break;
                }
            }

            /// <summary>
            /// Pushes the clamped slider values to the audio manager on every change, so the user
            /// hears them before they are saved.
            /// </summary>
            private void OnValueChanged()
            {
                this.scene.MilarelGameFacilitator.GetAudioManager().SetBaseBgmVolume(this.scene.GetConfigBgmVolume());
                this.scene.MilarelGameFacilitator.GetAudioManager().SetBaseSeVolume(this.scene.GetConfigSeVolume());
            }
            
            void ClearEvents()
            {
                this.scene.configUi.OnClickButtonEvent -= OnClickButton;
                this.scene.configUi.OnValueChangedEvent -= OnValueChanged;
            }

            /// <summary>
            /// The back key takes the same path as the Back button but plays no sound.
            /// </summary>
            public override void OnPressBackKey()
            {
                BackToTitle();
            }

            /// <summary>
            /// The config is saved inside the fade-out callback, just before the title scene
            /// starts.
            /// </summary>
            private void BackToTitle()
            {
                ClearEvents();
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    
                    this.scene.SaveConfig();
                    this.scene.MilarelGameFacilitator.StartScene(TitleScene.TitleScene.ScenePrefabPath);
                });
            }

            public override void OnExitState()
            {
                
            }
        }
        
        public class InitializeState : Milarel.Common.MilarelSceneStateBase
        {
            private ConfigScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<ConfigScene>();
                
                // The settings UI is instantiated only on the first entry; later entries reuse it.
                if (this.scene.configUi == null)
                {
                    this.scene.configUi = UnityEngine.Object.Instantiate(this.scene.configUiPrefab);
                    this.scene.AddUI(this.scene.configUi, Milarel.Common.MilarelUICanvas.InContentLayers.ContentLayer);

                    this.scene.configUi.Closed();
                }
                
                // Passes the current saved config to the UI on every entry, not only when it is
                // created.
                this.scene.configUi.AcceptConfigData(this.scene.MilarelGameFacilitator.userConfigData);

                this.scene.SendEvent("Next");
            }
            
            public override void OnExitState()
            {
                
            }
        }
        #endregion
    }
}
