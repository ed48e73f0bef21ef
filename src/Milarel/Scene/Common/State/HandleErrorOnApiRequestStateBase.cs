/*
 * Base scene state that shows an API error in a message dialog and sends a scene event once the
 * user dismisses it. OnApiError reads the message from the response and passes it to
 * ShowErrorDialog. Subclasses may also call ShowErrorDialog with their own title and text. They
 * can change the event that is sent by overriding SendEventNameWhenDialogClosed.
 */
using Milarel.Common;
using Milarel.Common.Network.Api;
using Milarel.UI.Common.Dialog;
using RenmeTra.Network.Api;
using UnityEngine;

namespace Milarel.Scene.Common.State
{
    public class HandleErrorOnApiRequestStateBase : MilarelSceneStateBase, IHandleErrorOnApiRequest
    {
        /// <summary>
        /// Looked up on first use and cleared when the dialog closes, so each error looks the scene
        /// up again.
        /// </summary>
        private MilarelSceneBase sceneBase;
        private MessageDialogUI messageDialogUi;
        
        protected virtual string SendEventNameWhenDialogClosed
        {
            get { return "ApiError"; }
        }

        public virtual void OnApiError(IApi api)
        {
            // Assumes the response is a MilarelApiResponse; any other type throws an
            // InvalidCastException here.
            var error = ((MilarelApiResponse) api.GetResponse()).error;
            
            ShowErrorDialog("Error", error.message);
        }

        protected void ShowErrorDialog(string dialogTitle, string errorMessage)
        {
            if (this.sceneBase == null)
            {
                this.sceneBase = GetScene<MilarelSceneBase>();
            }
            
            this.messageDialogUi = this.sceneBase.MilarelGameFacilitator.CreateMessageDialogUI(dialogTitle, errorMessage);
            this.sceneBase.AddUI(this.messageDialogUi, RenmeTra.UI.UICanvas.Layers.ForegroundLayer);
            this.messageDialogUi.OnClickButtonEvent += OnClickDialogButton;
            this.messageDialogUi.Open();
        }

        private void OnClickDialogButton(DialogUi.ButtonTypes buttonType)
        {
            // Unsubscribed first so that one click is handled only once, before the close
            // animation runs.
            this.messageDialogUi.OnClickButtonEvent -= OnClickDialogButton;
            
            switch (buttonType)
            {
                case DialogUi.ButtonTypes.Close:
                case DialogUi.ButtonTypes.Ok:
                case DialogUi.ButtonTypes.Cancel:
                case DialogUi.ButtonTypes.BlackCurtain:
                {
                    // The GameObject is destroyed and the event is sent only after the close
                    // finishes. The fields are cleared last because this callback still reads
                    // them.
                    this.messageDialogUi.Close(() =>
                    {
                        GameObject.Destroy(this.messageDialogUi.gameObject);
                        this.sceneBase.SendEvent(SendEventNameWhenDialogClosed);
                        this.messageDialogUi = null;
                        this.sceneBase = null;
                    });
                    
                    break;
                }
            }
        }
    }
}
