/*
 * Base trap component that turns 2D trigger contacts into events, firing OnEnterTrapEvent or
 * OnExitTrapEvent with itself only when the other collider's game object is on the player layer.
 * RunStage subscribes to these on each trap and relays them. OnDestroy clears all subscribers.
 */
using System;
using Run.Components.Run.Player;
using UnityEngine;

namespace Run.Components.Run.Stage.Trap
{
    public class TrapBase : MonoBehaviour
    {
        public event Action<TrapBase> OnEnterTrapEvent;

        public event Action<TrapBase> OnExitTrapEvent;

        public void Initialize()
        {
            
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            EnterTrap(other.gameObject);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            ExitTrap(other.gameObject);
        }

        private void EnterTrap(GameObject targetGameObject)
        {
            // The layer name comes from RunPlayer, and the check is on the collider's own game
            // object, not on its parents.
            if (targetGameObject.layer == LayerMask.NameToLayer(RunPlayer.PlayerLayerName))
            {
                OnEnterTrapEvent?.Invoke(this);
            }
        }

        private void ExitTrap(GameObject targetGameObject)
        {
            if (targetGameObject.layer == LayerMask.NameToLayer(RunPlayer.PlayerLayerName))
            {
                OnExitTrapEvent?.Invoke(this);
            }
        }

        private void OnDestroy()
        {
            OnEnterTrapEvent = null;
            OnExitTrapEvent = null;
        }
    }
}
