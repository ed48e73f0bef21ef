/*
 * Builds a run from a stage prefab and a player prefab, then each frame makes the camera follow
 * the player and watches for a fall below the stage. It subscribes to the stage's trap enter and
 * exit events: goal and enemy traps are forwarded through OnTrapEvent, ride traps parent the
 * player, and breakable traps spawn an elimination effect from the object cache. Falling raises a
 * Falled event once per Ready, and Ready also puts the player back at the stage start. Initialize
 * and OnDestroy tear down any previous stage and player and unsubscribe from the stage first.
 */
using System;
using System.Linq;
using RenmeTra.ObjectCache;
using Run.Components.Run.Player;
using Run.Components.Run.Stage;
using Run.Components.Run.Stage.Effect;
using Run.Components.Run.Stage.Trap;
using UnityEngine;

namespace Run.Components.Run {
    /// <summary>
    /// ラン処理本体.
    /// </summary>
    public class RunHandler : MonoBehaviour {
        /// <summary>
        /// イベントの種別.
        /// </summary>
        public enum EventTypes {
            Non,
            /// どこかに落ちた
            Falled,
        }

        public event Action<EventTypes> OnEvent = null;

        /// <summary>
        /// トラップ系イベント(ゴール、エネミー).
        /// </summary>
        public event Action<TrapBase> OnTrapEvent = null;

        #region Inspector

        [ SerializeField ]
        private RunCamera runCamera;

        [ SerializeField ]
        private Transform runStageLocator;

        #endregion

        private RunStage  acceptedRunStage;
        private RunPlayer acceptedRunPlayer;

        /// <summary>
        /// Latches Falled so that CheckFallingPlayer sends the event only once; Ready resets it to
        /// Non.
        /// </summary>
        private EventTypes currentState;
        

        #region Unity Event
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets RunStage.
        /// </summary>
        public RunStage Stage { get { return acceptedRunStage; } }

        /// <summary>
        /// Gets RunPlayer.
        /// </summary>
        public RunPlayer Player { get { return acceptedRunPlayer; } }

        #endregion


        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="runStagePrefab">プレハブ.</param>
        /// <param name="runPlayerPrefab">プレハブ.</param>
        public void Initialize( RunStage runStagePrefab, RunPlayer runPlayerPrefab ) {
            // Calls the same teardown OnDestroy uses, so calling Initialize again replaces the run
            // without leaving a stale handler on the old stage.
            DisposeStageAndPlayer();

            //ステージ、プレイヤー生成.
            acceptedRunStage  = Instantiate( runStagePrefab, runStageLocator, false );
            // The player is created under the stage, whose transform the player then stores as its
            // default parent in its own Initialize.
            acceptedRunPlayer = Instantiate( runPlayerPrefab, acceptedRunStage.transform, false );
            acceptedRunStage.Initialize();
            // The camera's extents must be cached before the first Update, because
            // AdjustCameraPosition reads CameraWorldRect.
            runCamera.Initialize();
            acceptedRunPlayer.Initialize( acceptedRunStage );
            acceptedRunStage.OnEnterTrapEvent += OnEnterTrap;
            acceptedRunStage.OnExitTrapEvent  += OnExitTrap;
            // Ready reads PlayerBeginLocator, so it must come after the stage is created.
            Ready();
        }

        /// <summary>
        /// Goal and enemy traps are handed to OnTrapEvent listeners, ride traps carry the player,
        /// breakable traps begin elimination, and any other trap is ignored.
        /// </summary>
        private void OnEnterTrap( TrapBase trapBase ) {
            if ( trapBase is GoalTrap ) {
                if ( OnTrapEvent != null ) {
                    OnTrapEvent( trapBase );
                }
            }
            else if ( trapBase is EnemyTrap ) {
                if ( OnTrapEvent != null ) {
                    OnTrapEvent( trapBase );
                }
            }
            else if ( trapBase is RideTrap ) {
                Player.RideOn( trapBase.transform );
            }
            else if ( trapBase is BreakableTrap ) {
                BreakableTrap trap = ( BreakableTrap ) trapBase;
                trap.EliminationAfterSeconds( OnBreakableTrapElimination );
            }
        }

        private void OnExitTrap( TrapBase trapBase ) {
            RideTrap rideTrap = trapBase as RideTrap;
            // Reacts only when the player is parented to the trap being left, so leaving some
            // other ride trap keeps the current ride.
            if ( rideTrap != null && Player.IsRide( rideTrap ) ) {
                Player.RideOff();
                // 自オブジェクト直下なら, 乗ったままにする.
                var touchedTraps = Player.FindTouchedTraps<RideTrap>();
                // If the player still touches another ride trap, the first one found is ridden
                // next, which keeps the player attached while moving from one platform to the
                // next.
                if ( touchedTraps.Any() ) {
                    Player.RideOn( touchedTraps[0].transform );
                }
            }
        }


        /// <summary>
        /// 再試験時, スタート地点に戻す処理.
        /// </summary>
        public void Ready()
        {
            // Also resets the falling latch, so a fall after a retry is reported again.
            acceptedRunPlayer.transform.position = acceptedRunStage.PlayerBeginLocator.position;
            acceptedRunPlayer.InitializeAnimation();
            acceptedRunPlayer.TurnToRight();
            currentState = EventTypes.Non;
        }

        private void OnBreakableTrapElimination( BreakableTrap trap ) {
            // The effect is spawned only when the trap's effect prefab is an ICacheObject;
            // otherwise nothing is shown.
            if ( trap.EliminationEffect is ICacheObject ) {
                Effect effect =
                    ObjectCacheManager.Instance.Instantiation<Effect>( trap.EliminationEffect );
                // The dispose callback destroys the effect's GameObject when the effect reports
                // that it has finished.
                effect.OnDisposeCallback = OnDisposeEffect;
                effect.InitializeEffect();
                // Placed under the trap's parent so that it stays in the stage hierarchy and can
                // outlive the trap object.
                effect.transform.SetParent( trap.transform.parent );
                effect.transform.position = trap.transform.position;
                effect.Play();
            }
        }

        private void OnDisposeEffect( IEffect ieffect ) {
            Effect effect = ( Effect ) ieffect;
            Destroy( effect.gameObject );
        }

        private void Update() {
            // Nothing runs until Initialize has created both objects, or after
            // DisposeStageAndPlayer has cleared them.
            if ( acceptedRunStage != null &&
                 acceptedRunPlayer != null ) {
                AdjustCameraPosition();
                CheckFallingPlayer();
            }
        }

        private void CheckFallingPlayer() {
            if ( currentState == EventTypes.Falled ) {
                return;
            }

            if ( acceptedRunPlayer.transform.position.y < acceptedRunStage.FallingWorldPositionY ) {
                currentState = EventTypes.Falled;
                SendEvent( EventTypes.Falled );
            }
        }

        private void AdjustCameraPosition() {
            // プレイヤーの現在位置.
            Vector3 cameraMovingPosition = acceptedRunPlayer.transform.position;
            // The camera follows the player only horizontally; y is fixed so that the view's
            // bottom edge sits on CameraBottomWorldPositionY.
            cameraMovingPosition.y = acceptedRunStage.CameraBottomWorldPositionY + runCamera.CameraWorldRect.height / 2;
            cameraMovingPosition.z = runCamera.transform.position.z;


            // With half width 8.9, a left end of 0 and the player at x 3, the camera is clamped to
            // x 8.9; when the stage is narrower than the view, the left clamp wins.
            float cameraWorldMoveHalfWidth = runCamera.CameraWorldRect.width / 2;
            float stageLeftEndX            = acceptedRunStage.StageLeftEndPosition;
            float stageRightEndX           = acceptedRunStage.StageRightEndPosition;

            // 左端にはみ出したら.
            if ( cameraMovingPosition.x - cameraWorldMoveHalfWidth < stageLeftEndX ) {
                cameraMovingPosition.x = stageLeftEndX + cameraWorldMoveHalfWidth;
            }
            // 右端にはみ出したら.
            else if ( cameraMovingPosition.x + cameraWorldMoveHalfWidth > stageRightEndX ) {
                cameraMovingPosition.x = stageRightEndX - cameraWorldMoveHalfWidth;
            }
            // カメラの位置を変更.
            runCamera.transform.position = cameraMovingPosition;
        }

        /// <summary>
        /// Invokes nothing when there are no subscribers.
        /// </summary>
        private void SendEvent( EventTypes eventType ) {
            if ( OnEvent != null ) {
                OnEvent( eventType );
            }
        }

        private void DisposeStageAndPlayer() {
            if ( acceptedRunStage != null ) {
                acceptedRunStage.OnEnterTrapEvent -= OnEnterTrap;
                acceptedRunStage.OnExitTrapEvent  -= OnExitTrap;
                // Handlers are removed before destroying the stage, so no trap event reaches this
                // handler after teardown.
                Destroy( acceptedRunStage.gameObject );
            }
            acceptedRunStage = null;
            if ( acceptedRunPlayer != null ) {
                Destroy( acceptedRunPlayer.gameObject );
            }
            acceptedRunPlayer = null;
        }

        #region Unity Event

        private void OnDestroy() {
            OnEvent = null;
            DisposeStageAndPlayer();
        }

        #endregion
    }
}
