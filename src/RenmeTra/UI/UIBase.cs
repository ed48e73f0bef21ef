/*
 * Base UI class whose open state is its GameObject's active flag. Awake and OnDestroy forward to
 * abstract hooks, and Open and Close go through virtual animation methods.
 */
using System;
using UnityEngine;

namespace RenmeTra.UI {
    public abstract class UIBase : MonoBehaviour {
        private void Awake() {
            OnAwakeUI();
        }

        protected abstract void OnAwakeUI();

        public virtual bool IsOpened => gameObject.activeSelf;
        public virtual bool IsClosed => !gameObject.activeSelf;

        public virtual void Open(Action callback = null) {
            OpenAnimation(callback);
        }
        
        public virtual void Close(Action callback = null) {
            CloseAnimation(callback);
        }

        /// <summary>
        /// By default there is no animation: the object is activated and the callback runs at once.
        /// </summary>
        public virtual void OpenAnimation(Action callback = null) {
            gameObject.SetActive(true);
            callback?.Invoke();
        }
        public virtual void CloseAnimation(Action callback = null) {
            gameObject.SetActive(false);
            callback?.Invoke();
        }

        private void OnDestroy() {
            OnDestroyUI();
        }

        protected abstract void OnDestroyUI();
    }
}
