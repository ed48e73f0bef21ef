/*
 * Moves a stage object, such as a moving floor or a spike, along a looping local path with
 * DOTween, starting as soon as the object wakes. Begin snaps the object to its start position and
 * builds an endless, speed-based, linear path tween. The tween is killed again on destroy.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Run.Components.Run.Stage {
    /// <summary>
    /// ステージ側オブジェクトのTween.
    /// 移動床やトゲ.
    /// </summary>
    public class RunObjectTween : MonoBehaviour {
        /// <summary>
        /// Tween情報.
        /// </summary>
        [ Serializable ]
        public class TweenInfo {
            /// <summary>
            /// Tweenの移動経路計算方式.
            /// </summary>
            [ SerializeField ]
            public PathType pathType;

            /// <summary>
            /// Tween移動座標配列.</summary>
            [ SerializeField ]
            public Vector3[] localPositions = new Vector3[0];

            /// <summary>
            /// Tween初期位置.
            /// </summary>
            [ SerializeField ]
            public Vector3 startLocalPosition;

            /// <summary>
            /// Tween速さ.
            /// </summary>
            [ SerializeField ]
            public float tweenSpeed;
        }

        #region Inspector

        /// <summary>
        /// Read only by Begin, so it must be set up before Awake runs.
        /// </summary>
        [ SerializeField ]
        private TweenInfo tweenInfo;

        #endregion

        /// <summary>
        /// Kept so that the tween can be killed when the path restarts or the object is destroyed.
        /// </summary>
        private Tweener tween;


        #region Properties

        /// <summary>
        /// Gets TweenInfo.
        /// </summary>
        public TweenInfo AcceptedTweenInfo { get { return tweenInfo; } }

        #endregion

        #region Unity Event

        private void Awake() {
            Begin();
        }

        #endregion


        /// <summary>
        /// 動き出す処理.
        /// </summary>
        private void Begin() {
            // Any earlier tween is killed first, so two tweens never drive the same transform.
            DisposeTween();
            // The path tween starts from the current position, so this snap fixes where the first
            // segment begins.
            transform.localPosition = tweenInfo.startLocalPosition;
            //ループする座標移動Tween.
            tween = transform.DOLocalPath( tweenInfo.localPositions, tweenInfo.tweenSpeed, tweenInfo.pathType,
                    PathMode.Full3D )
                .SetSpeedBased( true )
                .SetEase( Ease.Linear )
                .SetLoops( -1 );
        }

        /// <summary>
        /// Tweenの削除.
        /// </summary>
        private void DisposeTween() {
            // Killing the tween prevents it from moving the transform after the object is gone.
            if ( tween != null ) {
                tween.Kill();
                tween = null;
            }
        }

        /// <summary>
        /// TweenInfo更新.
        /// </summary>
        /// <param name="newTweenInfo">TweenInfo.</param>
        public void AcceptTweenInfo( TweenInfo newTweenInfo ) {
            // Only stores the info; Begin is private and called only from Awake, so a tween that
            // is already running keeps its old path.
            tweenInfo = newTweenInfo;
        }

        #region Unity Event

        /// <summary>
        /// The tween is killed on destroy so that it stops driving this transform.
        /// </summary>
        private void OnDestroy() {
            DisposeTween();
        }

        #endregion
    }
}
