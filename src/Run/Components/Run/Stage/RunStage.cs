/*
 * Describes one run stage in the scene: where the player starts, its left and right ends, the
 * camera floor, the fall-out height and its time limit. Initialize collects every TrapBase below
 * it, inactive ones included, and relays their enter and exit events through its own events, so
 * listeners subscribe once to the stage instead of to each trap. OnDestroy undoes those
 * subscriptions and drops the stage's own listeners. Positions are serialized as local offsets and
 * turned into world values when read.
 */
using System;
using Run.Components.Run.Stage.Trap;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Run.Components.Run.Stage
{
    public class RunStage : MonoBehaviour
    {
        [SerializeField]
        private Transform playerBeginLocator = null;

        /// <summary>
        /// Offsets from the stage origin in local units; the properties below multiply them by the
        /// world scale.
        /// </summary>
        [SerializeField]
        private float stageLeftEndLocalPosition;

        [SerializeField]
        private float stageRightEndPosition;

        [SerializeField]
        private float cameraBottomLocalPositionY;

        [SerializeField]
        private float fallingLocalPositionY;

        [SerializeField]
        private float timeLimitSeconds = 10.0f;
        private bool trapInitialized;

        private TrapBase[] trapsBase;

        public event Action<TrapBase> OnEnterTrapEvent;

        public event Action<TrapBase> OnExitTrapEvent;
        
        public Transform PlayerBeginLocator => playerBeginLocator;

        public float TimeLimitSeconds
        {
            get => timeLimitSeconds;
            set => timeLimitSeconds = value;
        }

        /// <summary>
        /// World X = origin X + local offset × world scale X; e.g. origin 5, offset -10, scale 0.5
        /// gives 0.
        /// </summary>
        public float StageLeftEndPosition => transform.position.x + (stageLeftEndLocalPosition * transform.lossyScale.x);

        public float StageRightEndPosition => transform.position.x + (stageRightEndPosition * transform.lossyScale.x);

        public float CameraBottomPosition => transform.position.y + (cameraBottomLocalPositionY * transform.lossyScale.y);
        public float FallingPosition => transform.position.y + (fallingLocalPositionY * transform.lossyScale.y);

        /// <summary>
        /// These add the offset without scaling, so they match CameraBottomPosition and
        /// FallingPosition only when Y scale is 1; e.g. origin 0, offset -4, scale 2: scaled gives
        /// -8, this gives -4.
        /// </summary>
        public float CameraBottomWorldPositionY => transform.position.y + cameraBottomLocalPositionY;
        public float FallingWorldPositionY => transform.position.y + fallingLocalPositionY;

        /// <summary>
        /// The trapInitialized guard keeps a second call from subscribing again, which would fire
        /// each relayed event twice.
        /// </summary>
        public void Initialize()
        {
            if (trapInitialized == false)
            {
                // Passing true includes inactive children, so traps enabled later are relayed too;
                // traps added after this call are not.
                trapsBase = transform.GetComponentsInChildren<TrapBase>(true);
                foreach (var trapBase in trapsBase)
                {
                    if (trapBase != null)
                    {
                        trapBase.OnEnterTrapEvent += OnTrap;
                        trapBase.OnExitTrapEvent += ExitTrap;
                    }
                }

                trapInitialized = true;
            }
        }

        /// <summary>
        /// Reading .material gives each renderer its own material instance, so the shadow scale is
        /// set per renderer from the stage's X world scale.
        /// </summary>
        public void UpdateShadowByLossyScale()
        {
            var tilemapRenderers = GetComponentsInChildren<TilemapRenderer>();
            foreach (var tilemapRenderer in tilemapRenderers)
            {
                var material = tilemapRenderer.material;
                material.SetFloat("_ShadowLengthScale", transform.lossyScale.x);
            }
        }
        
        private void OnTrap(TrapBase trapBase)
        {
            OnEnterTrapEvent?.Invoke(trapBase);
        }

        private void ExitTrap(TrapBase trapBase)
        {
            OnExitTrapEvent?.Invoke(trapBase);
        }

        /// <summary>
        /// Unsubscribes from traps still alive and drops outside listeners, so neither side keeps
        /// references to the destroyed stage.
        /// </summary>
        private void OnDestroy()
        {
            if (trapsBase != null)
            {
                foreach (var trapBase in trapsBase)
                {
                    // Traps already destroyed compare equal to null under Unity's overloaded
                    // operator and are skipped.
                    if (trapBase != null)
                    {
                        trapBase.OnEnterTrapEvent -= OnTrap;
                        trapBase.OnExitTrapEvent -= ExitTrap;
                    }
                }
            }

            OnEnterTrapEvent = null;
            OnExitTrapEvent = null;
        }

        /// <summary>
        /// Uses the first active GoalTrap below the stage, returning Vector3.zero when none is
        /// found.
        /// </summary>
        public Vector3 FindGoalPosition()
        {
            var goalTrap = transform.GetComponentInChildren<GoalTrap>();
            if (goalTrap != null)
            {
                return goalTrap.transform.position;
            }

            return Vector3.zero;
        }
    }
}
