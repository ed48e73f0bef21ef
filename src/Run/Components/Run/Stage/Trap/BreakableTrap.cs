/*
 * Trap that removes its own game object a set time after EliminationAfterSeconds is called. That
 * call stores an optional callback and starts a timer that Update advances by frame time. Once the
 * timer passes the delay, the callback runs with this trap and the object is destroyed. The
 * elimination effect is only exposed here for other code to use.
 */
using System;
using Run.Components.Run.Stage.Effect;
using UnityEngine;

namespace Run.Components.Run.Stage.Trap
{
    public class BreakableTrap : TrapBase
    {
        [SerializeField]
        private Effect.Effect eliminationEffect = null;

        [SerializeField]
        private float secondsWillElimination = 1.0f;

        private Action<BreakableTrap> onEliminationEvent;

        private bool beginEliminationCount;
        private float currentCount;

        public float SecondsWillElimination
        {
            get => secondsWillElimination;
            set => secondsWillElimination = value;
        }

        public Effect.Effect EliminationEffect => eliminationEffect;
        
        /// <summary>
        /// Calling again restarts the count from zero and replaces any earlier callback.
        /// </summary>
        public void EliminationAfterSeconds(Action<BreakableTrap> onEliminationCallback = null)
        {
            onEliminationEvent = onEliminationCallback;
            beginEliminationCount = true;
            currentCount = 0.0f;
        }

        private void Eliminate()
        {
            if (onEliminationEvent != null)
            {
                // The callback runs before Destroy, and Unity destroys the object at the end of
                // the frame, so it still exists inside the callback.
                onEliminationEvent(this);
                onEliminationEvent = null;
            }

            Destroy(gameObject);
        }

        private void Update()
        {
            if (beginEliminationCount == true)
            {
                currentCount += Time.deltaTime;
                // Strictly greater, so with a 1.0 s delay removal happens on the first frame where
                // the sum exceeds 1.0; the flag is cleared first so Eliminate runs once.
                if (currentCount > secondsWillElimination)
                {
                    beginEliminationCount = false;
                    Eliminate();
                }
            }
        }

        private void OnDestroy()
        {
            onEliminationEvent = null;
        }
    }
}
