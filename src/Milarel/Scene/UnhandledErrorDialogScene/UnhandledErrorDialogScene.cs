/*
 * Shows an error dialog for an exception passed into the scene and ends by asking the facilitator
 * to reboot. Each nested state fetches the scene through GetScene and moves on by sending "Next";
 * the shown code does not fix which state follows which. The states share two scene fields: the
 * exception, and the dialog that InitializeState creates. Open and close advance only from their
 * animation callbacks, so the scene waits on the dialog's timing. IdleState advances only on a
 * button click.
 */
using Milarel.Common;
using Milarel.UI.Common.Dialog;
using RenmeTra.Exceptions;
using RenmeTra.SceneFsm;
using RenmeTra.UI;
using System;

namespace Milarel.Scene.UnhandledErrorDialogScene
{
	public class UnhandledErrorDialogScene : MilarelSceneBase
	{
		public static string ScenePrefabPath = "Scene/UnhandledErrorDialogScene";

		/// <summary>
		/// Created once by InitializeState and reused by every later state; Open and Close do
		/// nothing while it is null.
		/// </summary>
		private MessageDialogUI messageDialogUi;

		private Exception acceptedException;

		public class CloseState : MilarelSceneStateBase
		{
			private UnhandledErrorDialogScene scene;

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<UnhandledErrorDialogScene>();
				// With no dialog the state sends no event, so the scene stays in this state.
				if (scene.messageDialogUi != null)
				{
					scene.messageDialogUi.Close(() =>
					{
						FadeOutAndNext();
					});
				}
			}

			private void FadeOutAndNext()
			{
				// "Next" goes out only after the fade-out completes, so the screen is already
				// covered when the next state starts.
				scene.Facilitator.FadeModule.FadeOut(() =>
				{
					scene.SendEvent("Next", null);
				});
			}

			public override void OnExitState()
			{
			}
		}

		public class IdleState : MilarelSceneStateBase
		{
			private UnhandledErrorDialogScene scene;

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<UnhandledErrorDialogScene>();
				// Any button type advances. The handler is attached on entry and removed on exit,
				// so clicks in other states send no "Next".
				scene.messageDialogUi.OnClickButtonEvent += OnClickButton;
			}

			private void OnClickButton(DialogUi.ButtonTypes buttonTypes)
			{
				scene.SendEvent("Next", null);
			}

			public override void OnExitState()
			{
				scene.messageDialogUi.OnClickButtonEvent -= OnClickButton;
			}
		}

		public class InitializeState : MilarelSceneStateBase
		{
			private UnhandledErrorDialogScene scene;

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<UnhandledErrorDialogScene>();
				// A null parameter stores null, and any non-Exception parameter throws
				// InvalidCastException here.
				scene.acceptedException = (Exception)parameter;
				CreateMessageDialogUI(scene.acceptedException);
				// Sent synchronously, right after the dialog exists.
				scene.SendEvent("Next", null);
			}

			public override void OnExitState()
			{
			}

			private void CreateMessageDialogUI(Exception acceptedException)
			{
				// A dialog that already exists is kept as is. A second entry therefore still shows
				// the first exception's text.
				if (scene.messageDialogUi == null)
				{
					// Non-MilarelException errors show "-" as the code; a null exception leaves the
					// message line empty.
					string dialogMessage = $"エラーが発生した為、再起動を行います\n\nErrorCode : {(acceptedException is MilarelException milarelException ? milarelException.ErrorCode.ToString() : "-")}\n\n{(acceptedException != null ? acceptedException.Message : string.Empty)}";
					scene.messageDialogUi = scene.MilarelGameFacilitator.CreateMessageDialogUI("Error", dialogMessage, true);
					// destroyWithScene: true ties the dialog's lifetime to this scene.
					scene.AddUI(scene.messageDialogUi, UICanvas.Layers.ForegroundLayer, destroyWithScene: true);
				}
			}
		}

		public class OpenState : MilarelSceneStateBase
		{
			private UnhandledErrorDialogScene scene;

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<UnhandledErrorDialogScene>();
				if (scene.messageDialogUi != null)
				{
					// "Next" waits for the open animation's completion callback.
					scene.messageDialogUi.Open(() =>
					{
						scene.SendEvent("Next", null);
					});
				}
			}

			public override void OnExitState()
			{
			}
		}

		public class ReBootState : MilarelSceneStateBase
		{
			private UnhandledErrorDialogScene scene;

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<UnhandledErrorDialogScene>();
				// Sends no event; the reboot is the end of this scene's flow.
				scene.Facilitator.ReBoot();
			}

			public override void OnExitState()
			{
			}
		}
	}
}
