/*
 * Shows a paged help dialog built from the help table. InitializeState creates the dialog, loads
 * the help entries once and resets to the first page. HelpDataAcceptState loads the current page's
 * sprite and passes it to the dialog. IdleState turns Next and Prev clicks into an index change
 * and sends Next so the page is drawn again, or closes the dialog and finishes the scene. The
 * three states share the scene's dialog, entry list and current index.
 */
using System;
using System.Collections.Generic;
using Milarel.LocalMasterData;
using Milarel.UI.HelpScene;
using RenmeTra.UI;
using UnityEngine;

namespace Milarel.Scene.HelpScene
{
    public class HelpScene : Milarel.Common.MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/HelpScene";

        [SerializeField] private HelpDialogUi helpDialogUiPrefab;

        private HelpDialogUi helpDialogUi;
        private List<LocalMasterData.HelpTable.Data> helpDatas;
        /// <summary>
        /// Page index into helpDatas, kept between 0 and Count - 1 by NextPage and PrevPage.
        /// </summary>
        private int currentHelpIndex;

        
#region State
        public class IdleState : Milarel.Common.MilarelSceneStateBase
        {
            private HelpScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<HelpScene>();
                
                // Added on each entry and removed both on a click and in OnExitState, so only one
                // handler is attached per visit.
                this.scene.helpDialogUi.OnClickButtonEvent += OnClickButton;
                
                this.scene.helpDialogUi.Open();
            }

            private void OnClickButton(HelpDialogUi.ButtonTypes buttonType)
            {
                ClearEvents();
                
                switch (buttonType)
                {
                    case HelpDialogUi.ButtonTypes.Close:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        CloseHelp();
                        break;
                    case HelpDialogUi.ButtonTypes.Next:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        NextPage();
                        break;
                    case HelpDialogUi.ButtonTypes.Prev:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        PrevPage();
                        break;
                    default:
                        // Any other button type throws, after the handler has already been
                        // removed.
                        throw new ArgumentOutOfRangeException("buttonType", buttonType, null);
                }
            }

            private void CloseHelp()
            {
                // The scene finishes only after the close animation completes.
                this.scene.helpDialogUi.Close(() =>
                {
                    this.scene.FinishScene();
                });
            }

            private void NextPage()
            {
                this.scene.currentHelpIndex++;
                // Clamps at the last page: with 3 entries and index 2, Next gives 3, which is set
                // back to 2. Next is still sent, so the last page is shown again.
                if (this.scene.currentHelpIndex > this.scene.helpDatas.Count - 1)
                {
                    this.scene.currentHelpIndex = this.scene.helpDatas.Count - 1; 
                }
                this.scene.SendEvent("Next");
            }
            
            private void PrevPage()
            {
                this.scene.currentHelpIndex--;
                // Clamps at the first page: at index 0, Prev gives -1, which is set back to 0, and
                // the page is shown again.
                if (this.scene.currentHelpIndex < 0)
                {
                    this.scene.currentHelpIndex = 0;
                }
                this.scene.SendEvent("Next");
            }

            private void ClearEvents()
            {
                this.scene.helpDialogUi.OnClickButtonEvent -= OnClickButton;
            }
            
            public override void OnExitState()
            {
                ClearEvents();
            }
        }

        public class HelpDataAcceptState : Milarel.Common.MilarelSceneStateBase
        {
            private HelpScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<HelpScene>();
                // Resources.Load returns null when no sprite exists at that path, and that null is
                // passed on. An empty help list makes this index lookup throw.
                var sprite = Resources.Load<Sprite>(this.scene.helpDatas[this.scene.currentHelpIndex].ResourceName);
                this.scene.helpDialogUi.AcceptData(this.scene.helpDatas, this.scene.currentHelpIndex, sprite);
                
                this.scene.SendEvent("Next");
            }

            public override void OnExitState()
            {
                
            }
        }
        
        public class InitializeState : Milarel.Common.MilarelSceneStateBase
        {
            private HelpScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<HelpScene>();
                
                if (this.scene.helpDialogUi == null)
                {
                    this.scene.helpDialogUi = UnityEngine.Object.Instantiate(this.scene.helpDialogUiPrefab);
                    this.scene.AddUI(this.scene.helpDialogUi, UICanvas.Layers.ForegroundLayer);

                    this.scene.helpDialogUi.Closed();
                }

                // The table is read only on the first entry, while the index is reset to 0 on
                // every entry.
                if (this.scene.helpDatas == null)
                {
                    this.scene.helpDatas = LocalMasterData.HelpTable.FindAllHelpDatas();
                }

                this.scene.currentHelpIndex = 0;
                this.scene.SendEvent("Next");
            }
            
            public override void OnExitState()
            {
                
            }
        }
        #endregion
        
    }
}
