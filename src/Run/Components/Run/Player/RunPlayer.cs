/*
 * Drives a 2D platformer character whose Rigidbody2D, Animator and BoxCollider2D are fetched
 * lazily and cached. Callers steer it by setting a horizontal direction and calling Jump and
 * StopJump; FixedUpdate turns those values into velocity and extra jump impulses. LateUpdate reads
 * the resulting velocity back to set animator flags and to flip the sprite's facing. Initialize
 * must run first, because it stores the stage transform that riding and ride checks compare
 * against, and it builds the filter used to find touched traps. Appearance and disappearance store
 * a callback that fires once when the matching Complete method is called.
 */
using Milarel.Audio;
using Run.Components.Run.Stage;
using Run.Components.Run.Stage.Trap;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Run.Components.Run.Player {
    [ RequireComponent( typeof( Rigidbody2D ) ) ]
    [ RequireComponent( typeof( Animator ) ) ]
    [ RequireComponent( typeof( BoxCollider2D ) ) ]
    public class RunPlayer : MonoBehaviour {
        #region Animation parameters

        /// <summary>
        /// Hashed once so that LateUpdate can set the moving and airborne bools each frame without
        /// hashing the strings again.
        /// </summary>
        private static readonly int MoveAnimationParameter = Animator.StringToHash( "IsMove" );
        private static readonly int JumpAnimationParameter = Animator.StringToHash( "IsOnAir" );

        #endregion

        public static string PlayerLayerName = "Player";
        /// <summary>
        /// Used both by the ground box cast in IsOnAir and by the trap contact filter built in
        /// Initialize.
        /// </summary>
        private static string StageLayerName = "Stage";

        // コンテンツのトランスフォーム.
        #region Inspector

        [ SerializeField ]
        private Transform contentTransform;

        /// <summary>
        /// Size of the box cast in IsOnAir; half its x also scales the cast distance in
        /// CalcBoxCastDistance.
        /// </summary>
        [ SerializeField ]
        private Vector2 groundDeterminationBoxSize;

        [ SerializeField ]
        private float moveVelocity       = 9;

        /// <summary>
        /// Only read by Dead, as the upward impulse of the death hop.
        /// </summary>
        [ SerializeField ]
        private float jumpVelocity       = 20.5f;

        /// <summary>
        /// Upward impulse applied once at the moment Jump succeeds.
        /// </summary>
        [ SerializeField ]
        private float minJumpVelocity    = 10f;

        /// <summary>
        /// Length of the window after Jump during which holding the jump adds lift; it is also the
        /// divisor that spreads maxJumpVelocity over that window.
        /// </summary>
        [ SerializeField ]
        private float maxVelocitySeconds = 0.25f;

        /// <summary>
        /// Total extra upward impulse spread evenly over maxVelocitySeconds while the jump is held.
        /// </summary>
        [ SerializeField ]
        private float maxJumpVelocity    = 10f;

        /// <summary>
        /// One-time downward impulse applied when a jump first starts falling; the default 0 leaves
        /// the fall unchanged.
        /// </summary>
        [ SerializeField ]
        private float addVelocityWhenFallDown = 0;

        #endregion

        // 出現演出終了コールバック.
        private Action onAppearanceCompleteCallback;

        // 撤退演出終了コールバック.
        private Action onDisAppearanceCompleteCallback;

        /// <summary>
        /// Left at its default value until Initialize fills it in, so FindTouchedTraps depends on
        /// Initialize having run.
        /// </summary>
        private ContactFilter2D contactFilterForTrap;

        private BoxCollider2D acceptedCollider;
        private Rigidbody2D   acceptedRigidbody2D;
        private Animator      acceptedAnimator;

        [ HideInInspector ]
        public AudioClip JumpAudioClip;

        /// <summary>
        /// Set by each Jump and cleared at the first fixed step with negative vertical velocity, so
        /// the fall impulse fires at most once per jump.
        /// </summary>
        private bool reachedMaxJumpVelocityCheck;

        private float movingDirectionX;

        [ HideInInspector ]
        public float AdditionalMovingDirectionX;

        /// <summary>
        /// Reused contact buffer; GetContacts fills at most these 5 slots, so any further touching
        /// colliders are ignored.
        /// </summary>
        private Collider2D[] contacts = new Collider2D[5];

        /// <summary>
        /// The stage transform; IsRide treats any other parent as riding, and RideOff returns here.
        /// </summary>
        private Transform defaultParentTransform;
        private bool      nowJumpUp;

        private float jumpDeltaTime;

        private float moveVelocityRate = 1f;

        /// <summary>
        /// Only gates FixedUpdate and LateUpdate; the public methods still act while this is false.
        /// </summary>
        public bool Enabled = true; 

        #region Properties

        /// <summary>
        /// Each component property fetches on first use and then returns the cached reference.
        /// </summary>
        public BoxCollider2D Collider {
            get {
                return acceptedCollider ?? ( acceptedCollider = GetComponent<BoxCollider2D>() );
            }
        }

        public Rigidbody2D Rigidbody {
            get {
                return acceptedRigidbody2D ?? ( acceptedRigidbody2D = GetComponent<Rigidbody2D>() );
            }
        }

        public Animator Animator {
            get {
                return acceptedAnimator ?? ( acceptedAnimator = GetComponent<Animator>() );
            }
        }

        /// <summary>
        /// Sum of the steering direction and the external addition, clamped to [-1, 1]; for example
        /// 1 + 0.5 gives 1, and -0.3 + 0.5 gives 0.2.
        /// </summary>
        private float MovingDirectionX {
            get {
                float ret = movingDirectionX + AdditionalMovingDirectionX;
                if ( ret > 1f ) {
                    ret = 1f;
                }
                else if ( ret < -1f ) {
                    ret = -1f;
                }
                return ret;
            }
        }

        /// <summary>
        /// Casts against the horizontal travel: moving right casts left, moving left casts right,
        /// and standing still casts down.
        /// </summary>
        public Vector3 GetDirectionForBoxCast() {
            if ( Rigidbody.velocity.x > 0 ) {
                return Vector2.left;
            }
            if ( Rigidbody.velocity.x < 0 ) {
                return Vector2.right;
            }
            return Vector3.down;
        }

        /// <summary>
        /// Scales half the box width by the speed fraction; with width 1 and moveVelocity 9, x
        /// velocity 9 gives 0.5 and 4.5 gives 0.25.
        /// </summary>
        public float CalcBoxCastDistance() {
            return groundDeterminationBoxSize.x / 2 * Mathf.Abs( Rigidbody.velocity.x / moveVelocity );
        }

        /// <summary>
        /// Airborne means the box cast on the stage layer hit nothing; at rest the distance is 0,
        /// so only colliders that overlap the box at its start count.
        /// </summary>
        public bool IsOnAir {
            get {
                RaycastHit2D hit = Physics2D.BoxCast( ( Vector2 ) transform.position, groundDeterminationBoxSize, 0,
                    GetDirectionForBoxCast(), CalcBoxCastDistance(), LayerMask.GetMask( StageLayerName ) );
                return hit.collider == null;
            }
        }

        public bool IsMoving {
            get {
                // True for any nonzero x velocity, while the facing flip in LateUpdate needs a
                // speed above 1.
                return Math.Abs( Rigidbody.velocity.x ) > float.Epsilon;
            }
        }

        public float MoveVelocityRate {
            get { return moveVelocityRate; }
            set { moveVelocityRate = value; }
        }
        #endregion

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="stage">アタッチするステージ.</param>
        public void Initialize( RunStage stage ) {
            // Must run before riding, ride checks or trap queries; the filter accepts trigger
            // colliders on the stage layer only.
            defaultParentTransform = stage.transform;

            contactFilterForTrap = new ContactFilter2D() {
                useTriggers = true,
                useLayerMask = true,
                layerMask = LayerMask.GetMask( StageLayerName ),
            };
        }

        /// <summary>
        /// Keeps the world position while reparenting, so the player then follows the platform's
        /// movement without jumping.
        /// </summary>
        public void RideOn( Transform parenTransform ) {
            transform.SetParent( parenTransform, true );
        }

        public void RideOff() {
            transform.SetParent( defaultParentTransform, true );
        }

        /// <summary>
        /// Any parent other than the stage transform counts as riding, including no parent at all.
        /// </summary>
        public bool IsRide() {
            return transform.parent != defaultParentTransform;
        }

        public bool IsRide( RideTrap trap ) {
            return transform.parent == trap.transform;
        }

        /// <summary>
        /// 自分が触れているトラップを探す.
        /// </summary>
        /// <returns>触れているトラップの配列.</returns>
        public List<T> FindTouchedTraps<T>() where T : TrapBase {
            List<T> traps = new List<T>();

            // Only trigger colliders that carry a T are collected; the result is a fresh list,
            // which is empty when nothing matches.
            int contactsFound = Collider.GetContacts( contactFilterForTrap, contacts );
            for ( int i = 0; i < contactsFound; ++i ) {
                // コライダーがトリガーの場合.
                if ( contacts[i].isTrigger ) {
                    // トラップを登録.
                    T trap = contacts[i].GetComponent<T>();
                    if ( trap != null ) {
                        traps.Add( trap );
                    }
                }
            }
            return traps;
        }

        /// <summary>
        /// プレイヤーの移動方向を指定する.
        /// </summary>
        /// <param name="directionX"></param>
        public void AcceptMovingDirectionX( float directionX ) {
            // Clamps the input to [-1, 1]; for example 2.5 becomes 1.
            if ( directionX > 1f ) {
                directionX = 1f;
            }
            else if ( directionX < -1f ) {
                directionX = -1f;
            }
            movingDirectionX = directionX;
        }

        public void BeginMoveRight() {
            movingDirectionX = 1;
        }

        public void BeginMoveLeft() {
            movingDirectionX = -1;
        }

        /// <summary>
        /// Clears the external addition too, unlike Idle, which resets only the steering direction.
        /// </summary>
        public void StopMove() {
            AdditionalMovingDirectionX = 0;
            movingDirectionX = 0;
        }

        /// <summary>
        /// ジャンプ.
        /// </summary>
        public void Jump() {
            // Only a grounded player can jump, so pressing again in mid-air does nothing.
            if ( IsOnAir ) {
                return;
            }

            if ( JumpAudioClip != null ) {
                MilarelAudioManager.GetInstance().PlaySe( JumpAudioClip, false, gameObject );
            }

            // Arms the one-time fall impulse and starts the held-lift window from zero.
            reachedMaxJumpVelocityCheck = true;

            nowJumpUp     = true;
            jumpDeltaTime = 0;
            Rigidbody.AddForce( new Vector2( 0, minJumpVelocity ), ForceMode2D.Impulse );
        }

        /// <summary>
        /// ジャンプ停止.
        /// </summary>
        public void StopJump() {
            // Ends the held-lift window early, so a short press yields a lower jump than holding
            // for maxVelocitySeconds.
            nowJumpUp = false;
        }

        /// <summary>
        /// プレイヤーの被弾.
        /// </summary>
        public void Dead() {
            // Disables the collider so the player drops through the stage after the upward hop;
            // the hop's horizontal part is the x velocity just set to zero.
            Rigidbody.velocity = Vector2.zero;
            Animator.Play( "Dead" );
            Collider.enabled = false;
            Rigidbody.AddForce( new Vector2( Rigidbody.velocity.x, jumpVelocity ), ForceMode2D.Impulse );
        }

        public void InitializeAnimation() {
            Animator.Play( "Initialize" );
        }

        public void DisAppear( Action onCompleteCallback = null ) {
            onDisAppearanceCompleteCallback = onCompleteCallback;
            Animator.Play( "DisAppear" );
        }

        /// <summary>
        /// Clears the field before invoking, so a repeated call does nothing and the callback may
        /// register a new one.
        /// </summary>
        public void CompleteDisAppearanceFromAnimation() {
            if ( onDisAppearanceCompleteCallback != null ) {
                Action tempAction = onDisAppearanceCompleteCallback;
                onDisAppearanceCompleteCallback = null;
                tempAction();
            }
        }

        public void Appearance( Action onCompleteCallback = null ) {
            onAppearanceCompleteCallback = onCompleteCallback;
            Animator.Play( "Appearance" );
        }

        public void CompleteAppearanceFromAnimation() {
            if ( onAppearanceCompleteCallback != null ) {
                Action tempAction = onAppearanceCompleteCallback;
                onAppearanceCompleteCallback = null;
                tempAction();
            }
        }

        /// <summary>
        /// Re-enables the collider that Dead turned off and restarts the Idle state at time 0.
        /// </summary>
        public void Idle() {
            Animator.Play( "Idle", 0, 0 );
            Collider.enabled = true;
            Rigidbody.velocity = Vector2.zero;
            movingDirectionX = 0;
        }

        // ReSharper disable once UnusedMember.Local
        private void FixedUpdate() {
            if ( Enabled == false ) {
                return;
            }

            // Horizontal speed, for example 1 × 9 × 0.5 = 4.5 when the rate is halved.
            float moveX = MovingDirectionX * moveVelocity * moveVelocityRate;
            // Inside FixedUpdate, deltaTime equals the fixed step; with a 0.02 s step, 0.25 s and
            // 10, each step adds 0.8 for 13 steps, about 10.4 in total.
            if ( nowJumpUp &&
                 jumpDeltaTime < maxVelocitySeconds ) {
                jumpDeltaTime += Time.deltaTime;
                // 指定した時間だけ, 入力によって高くジャンプする.
                Rigidbody.AddForce( new Vector2( 0,
                    ( Time.fixedDeltaTime / maxVelocitySeconds ) * maxJumpVelocity ), ForceMode2D.Impulse );
            }

            // Waits for the first fixed step with downward velocity after a jump, then applies the
            // fall impulse once.
            if ( reachedMaxJumpVelocityCheck ) {
                if ( Rigidbody.velocity.y < 0 ) {
                    Rigidbody.AddForce( Vector2.down * addVelocityWhenFallDown, ForceMode2D.Impulse );
                    // 最大値に到達したら, 落下加速する.
                    reachedMaxJumpVelocityCheck = false;
                }
            }
            // Overwrites x every step, so horizontal forces from other sources do not persist,
            // while y keeps what physics produced.
            Rigidbody.velocity = new Vector2( moveX,
                Rigidbody.velocity.y );
        }

        public void TurnToRight() {
            // Facing is expressed by the sign of the content's x scale; the y and z scale are left
            // unchanged.
            Vector3 contentScale = contentTransform.localScale;
            contentScale.x           = 1f;
            contentTransform.localScale = contentScale;
        }

        public void TurnToLeft() {
            Vector3 contentScale = contentTransform.localScale;
            contentScale.x           = -1f;
            contentTransform.localScale = contentScale;
        }

        // ReSharper disable once UnusedMember.Local
        private void LateUpdate() {
            if ( Enabled == false ) {
                return;
            }

            bool isMoving = IsMoving;

            Animator.SetBool( MoveAnimationParameter, isMoving );
            Animator.SetBool( JumpAnimationParameter, IsOnAir );


            if ( isMoving ) {
                // Flips only above 1 unit per second, so small drift keeps the current facing.
                if ( Mathf.Abs( Rigidbody.velocity.x ) > 1f ) {
                    if ( Rigidbody.velocity.x > 0 ) {
                        TurnToRight();
                    }
                    else {
                        TurnToLeft();
                    }
                }
            }
        }

        public void RunAnimation() {
            Animator.SetBool( MoveAnimationParameter, true );
        }

        /// <summary>
        /// Drops references when the object is destroyed, so no callback can fire after that.
        /// </summary>
        private void OnDestroy() {
            JumpAudioClip                   = null;
            onAppearanceCompleteCallback    = null;
            onDisAppearanceCompleteCallback = null;
            contacts                        = null;
        }
    }
}
