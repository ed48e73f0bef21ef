/*
 * Swaps animation clips on an Animator at runtime without restarting what each layer is playing.
 * One of the AcceptAnimator overloads must run first: each installs an AnimatorOverrideController
 * as the animator's controller and keeps both references. Subclasses then call
 * ChangeAnimationClip. It snapshots every layer's current state, replaces the clip through the
 * override controller, updates the animator with zero delta time, and replays each layer from the
 * snapshot. Dispose, which OnDestroy also runs, drops the references, after which clip changes
 * return without effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Milarel.Components.Common.Animation
{
    [System.Serializable]
    public class AnimationClipChangeBehaviour : MonoBehaviour
    {
        /// <summary>
        /// 置き換え対象のアニメータ
        /// </summary>
        Animator changeTargetAnimator;

        /// <summary>
        /// オーバーライド用アニメータコントローラ
        /// </summary>
        protected AnimatorOverrideController overrideController;

        /// <summary>
        /// 管理に必要なアニメータを保持させる
        /// </summary>
        /// <param name="targetAnimator">置き換え対象のアニメータ</param>
        public virtual void AcceptAnimator (Animator targetAnimator)
        {
            // Wraps the animator's controller, and the animator plays through the wrapper, so clip
            // changes through it reach the animator.
            var targetOverrideController = new AnimatorOverrideController () {
                runtimeAnimatorController = targetAnimator.runtimeAnimatorController
            };

            changeTargetAnimator = targetAnimator;
            overrideController = targetOverrideController;
            changeTargetAnimator.runtimeAnimatorController = overrideController;
        }

        /// <summary>
        /// 管理に必要なアニメータを保持させる
        /// </summary>
        /// <param name="targetAnimator">置き換え対象のアニメータ</param>
        public void AcceptAnimator (Animator targetAnimator, AnimatorOverrideController targetOverrideController)
        {
            changeTargetAnimator = targetAnimator;
            // The passed controller is copied with Instantiate, so clip overrides made later
            // change this copy and not the shared asset.
            overrideController = Instantiate (targetOverrideController);

            changeTargetAnimator.runtimeAnimatorController = overrideController;
        }

        /// <summary>
        /// デフォルト再生の変更を試みる
        /// </summary>
        protected void ChangeAnimationClip (string defaultAnimationName, AnimationClip newClip)
        {
            //アニメータが有効になっていない状態だと、GetCurrentAnimatorStateInfoが正常な値を返さないので
            //ここで何もせずreturnする
            if (changeTargetAnimator == null || this.overrideController == null) {
                // Before AcceptAnimator or after Dispose both references are null, so the call
                // quietly does nothing.
                return;
            }

            //現在のステートを保持
            AnimatorStateInfo[] layerInfo = this.GetAllAnimationStates ();

            //アニメーションの切り替え
            this.overrideController [defaultAnimationName] = newClip;

            //アップデートさせてステート情報を最新に
            changeTargetAnimator.Update (0.0f);

            //現在のステートを復元する
            ReStoreAnimationState (layerInfo);
        }

        /// <summary>
        /// 現在のアニメーションステートを保持する
        /// </summary>
        AnimatorStateInfo [] GetAllAnimationStates ()
        {
            if (changeTargetAnimator == null) {
                return null;
            }

            var layerCount = changeTargetAnimator.layerCount;
            // One entry per layer, indexed by layer number, so ReStoreAnimationState can match
            // each saved state to its layer.
            var layerStatus = new AnimatorStateInfo [layerCount];

            for (int i = 0; i < changeTargetAnimator.layerCount; i++) {
                layerStatus [i] = changeTargetAnimator.GetCurrentAnimatorStateInfo (i);
            }

            return layerStatus;
        }

        /// <summary>
        /// 現在のアニメーションステートを設定する
        /// </summary>
        void ReStoreAnimationState (IList<AnimatorStateInfo> layerInfo)
        {
            for (int i = 0; i < changeTargetAnimator.layerCount; i++) {
                // Replaying by state hash and normalized time resumes a layer at the same fraction
                // of its state, even when the new clip has a different length.
                changeTargetAnimator.Play (layerInfo [i].fullPathHash, i, layerInfo [i].normalizedTime);
            }
        }

        void OnDestroy ()
        {
            Dispose ();
        }

        /// <summary>
        /// 破棄処理、サブクラスのDisposeではこのDisposeを呼ぶ。
        /// </summary>
        public virtual void Dispose ()
        {
            // Only the references are cleared; the animator keeps the override controller that
            // AcceptAnimator installed.
            changeTargetAnimator = null;
            overrideController = null;
        }
    }
}
