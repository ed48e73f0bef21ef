/*
 * Shows the marathon details and lets the player either start the marathon run or go back to the
 * title. InitializeState creates the detail UI once, makes sure a saved marathon score exists,
 * gives the UI that score and two course names, loads the stage-select BGM if it is missing, and
 * then sends "Next". IdleState subscribes to the UI's button event, plays the BGM, opens the UI
 * and fades in. A button press or the back key first unsubscribes, then fades out and starts the
 * run scene or the title scene.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using RenmeTra;
using RenmeTra.ResourceLoader;

using Milarel.Common;
using Milarel.UI.StopwatchScene;
using Milarel.Scene.RunScene;
using Milarel.Scene.TitleScene;
using Milarel.LocalMasterData;
using static Milarel.LocalSaveData.Data.UserScore;


namespace Milarel.Scene.MarathonDetailScene
{
	public class MarathonDetailScene : MilarelSceneBase
	{
		public static string ScenePrefabPath = "Scene/MarathonDetailScene";


		[SerializeField]
		MarathonDetailUi marathonDetailUiPrefab;
		MarathonDetailUi marathonDetailUi;

		#region class : IdleState

		public class IdleState : MilarelSceneStateBase
		{
			MarathonDetailScene scene;

			#region implement : MilarelSceneStateBase

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<MarathonDetailScene>();

				// Each path out of this state removes this handler again through ClearEvents.
				scene.marathonDetailUi.OnClickButtonEvent += this.OnClickButton;

				scene.MilarelGameFacilitator.GetAudioManager().PlayBgm(scene.MilarelGameFacilitator.sounds.StageSelectBgm, 0.1f, 0.1f);
				scene.marathonDetailUi.Open();

				scene.MilarelGameFacilitator.FadeModule.FadeIn();
			}

			void OnClickButton(MarathonDetailUi.ButtonTypes buttonType)
			{
				// Unsubscribing before acting means extra clicks during the fade-out cannot start
				// a second transition.
				ClearEvents();

				switch (buttonType)
				{
					case MarathonDetailUi.ButtonTypes.Back:
						scene.MilarelGameFacilitator.GetAudioManager().PlaySe(scene.MilarelGameFacilitator.sounds.Cancel, false);
						BackToTitle();
						break;
					case MarathonDetailUi.ButtonTypes.Play:
						scene.MilarelGameFacilitator.GetAudioManager().PlaySe(scene.MilarelGameFacilitator.sounds.Ok, false);
						PlayMarathon();
						break;
				}
			}

			void PlayMarathon()
			{
				scene.MilarelGameFacilitator.GetAudioManager().StopBgm(0.5f);
				scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
				{
					var sceneParameter = new RunScene.RunScene.SceneParameter();
					// The stage is looked up inside the fade-out callback, and it is always the
					// first marathon stage.
					sceneParameter.StageData = RunStageTable.FindFirstMarathonStage();

					scene.MilarelGameFacilitator.StartScene(RunScene.RunScene.ScenePrefabPath, sceneParameter);
				});
			}

			void BackToTitle()
			{
				scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
				{
					scene.MilarelGameFacilitator.StartScene(TitleScene.TitleScene.ScenePrefabPath);
				});
			}

			public override void OnPressBackKey()
			{
				ClearEvents();
				BackToTitle();
			}


			void ClearEvents()
			{
				scene.marathonDetailUi.OnClickButtonEvent -= this.OnClickButton;
			}

			/// <summary>
			/// This may run after OnClickButton has already removed the handler. Removing a handler
			/// that is not subscribed does nothing on a C# event, so the repeated call is harmless.
			/// </summary>
			public override void OnExitState()
			{
				ClearEvents();
			}

			#endregion
		}
		#endregion

		#region class : InitializeState
		public class InitializeState : MilarelSceneStateBase
		{
			MarathonDetailScene scene;

			#region implement : MilarelSceneStateBase

			public override void OnEnterState(object parameter)
			{
				scene = GetScene<MarathonDetailScene>();

				// The UI is built only on the first entry and reused after that. Closed() leaves
				// it hidden until IdleState calls Open().
				if (scene.marathonDetailUi == null)
				{
					scene.marathonDetailUi = Instantiate<MarathonDetailUi>(scene.marathonDetailUiPrefab);
					
					scene.AddUI(scene.marathonDetailUi, MilarelUICanvas.InContentLayers.ContentLayer);

					scene.marathonDetailUi.Closed();
				}

				// A player with no marathon score gets a new one, which is initialised through
				// OnLoaded and saved at once.
				if(scene.MilarelGameFacilitator.userScoreData.MarathonScore == null)
				{
					scene.MilarelGameFacilitator.userScoreData.MarathonScore = new MarathonScoreData();
					scene.MilarelGameFacilitator.userScoreData.MarathonScore.OnLoaded();
					scene.MilarelGameFacilitator.userScoreData.Save();
				}

				var playStageData = RunStageTable.FindFirstMarathonStage();
				var finishedStageData = RunStageTable.FindFinishMarathonStage();

				// The UI receives the score plus the course names of the first and the finishing
				// marathon stages.
				scene.marathonDetailUi.AcceptDatas(scene.MilarelGameFacilitator.userScoreData.MarathonScore, playStageData.CourseName, finishedStageData.CourseName);

				LoadSounds(() =>
				{
					scene.SendEvent("Next");
				});
			}



			void LoadSounds(Action onCompleteLoadCallback)
			{
				// The sounds container lives on the facilitator and is shared across scenes, so a
				// clip that is already loaded is not queued again.
				if (scene.MilarelGameFacilitator.sounds == null)
					scene.MilarelGameFacilitator.sounds = new MilarelGameFacilitator.RunningSounds();

				var loadList = new List<ResourceLoader.LoadingInfo>();

				if (scene.MilarelGameFacilitator.sounds.StageSelectBgm == null)
					loadList.Add(scene.GetResourceLoader().Load<AudioClip>("Resources://sounds/BGM01", (objects, data) =>
					{
						// If the load returns no objects, StageSelectBgm stays null.
						if (objects != null && objects.Length > 0)
						{
							scene.MilarelGameFacilitator.sounds.StageSelectBgm = (AudioClip)objects[0];
						}
					}));

				scene.StartCoroutine(WaitLoadResources(loadList, onCompleteLoadCallback));
			}

			IEnumerator WaitLoadResources(List<ResourceLoader.LoadingInfo> loadingList, Action onCompleteCallback)
			{
				// With nothing queued, the callback runs straight away. This happens inside
				// StartCoroutine, so "Next" is sent while OnEnterState is still running.
				if (loadingList.Count <= 0)
				{
					if (onCompleteCallback != null)
						onCompleteCallback();

					yield break;
				}

				// The list is checked once per frame until every load reports Done.
				while (loadingList.Any(info => info.Status != ResourceLoader.LoadingInfo.LoadingStatus.Done))
				{
					yield return null;
				}

				if (onCompleteCallback != null)
					onCompleteCallback();
			}


			public override void OnExitState()
			{

			}
			#endregion
		}
		#endregion
	}
}
