using Milarel.Common;
using RenmeTra.Network.Api;
using UnityEngine;

namespace Milarel.Scene.Common.State
{
    public class HandleErrorOnApiRequestStateBase : MilarelSceneStateBase, IHandleErrorOnApiRequest
    {
        private global::Milarel.Common.MilarelSceneBase sceneBase;
        private UI.Common.Dialog.MessageDialogUI messageDialogUi;
        
        protected virtual string SendEventNameWhenDialogClosed
        {
            get { return "ApiError"; }
        }

        public virtual void OnApiError(IApi api)
        {
            // Assumes the response is a MilarelApiResponse; any other type throws an
            // InvalidCastException here.
            var error = ((global::Milarel.Common.Network.Api.MilarelApiResponse) api.GetResponse()).error;
            
            ShowErrorDialog("Error", error.message);
        }

        protected void ShowErrorDialog(string dialogTitle, string errorMessage)
        {
            // The scene is looked up lazily and cleared once the dialog closes, so each error
            // looks it up again.
            if (this.sceneBase == null)
            {
                this.sceneBase = GetScene<MilarelSceneBase>();
            }
            
            this.messageDialogUi = this.sceneBase.MilarelGameFacilitator.CreateMessageDialogUI(dialogTitle, errorMessage);
            this.sceneBase.AddUI(this.messageDialogUi, RenmeTra.UI.UICanvas.Layers.ForegroundLayer);
            // Subscribed after AddUI and before Open so the first click is caught; the handler
            // unsubscribes itself so one dialog sends only one event.
            this.messageDialogUi.OnClickButtonEvent += OnClickDialogButton;
            this.messageDialogUi.Open();
        }

        private void OnClickDialogButton(UI.Common.Dialog.DialogUi.ButtonTypes buttonType)
        {
            this.messageDialogUi.OnClickButtonEvent -= OnClickDialogButton;
            
            switch (buttonType)
            {
                case UI.Common.Dialog.DialogUi.ButtonTypes.Close:
                case UI.Common.Dialog.DialogUi.ButtonTypes.Ok:
                case UI.Common.Dialog.DialogUi.ButtonTypes.Cancel:
                case UI.Common.Dialog.DialogUi.ButtonTypes.BlackCurtain:
                {
                    // The event is sent only after the close animation ends and the object is
                    // destroyed, so the next state never sees this dialog. Button types not listed
                    // leave the dialog open with its handler already removed.
                    this.messageDialogUi.Close(() =>
                    {
                        GameObject.Destroy(this.messageDialogUi.gameObject);
                        // Subclasses override SendEventNameWhenDialogClosed to pick the
                        // transition; the default is "ApiError".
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
