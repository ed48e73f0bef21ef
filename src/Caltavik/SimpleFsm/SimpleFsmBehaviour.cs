/*
 * Runs a finite state machine on a Unity component. Serialized StateInfo entries name a state
 * class by type name, and each class is instantiated on first use and then reused. BeginFsm, or
 * Awake when executeOnAwake is set, enters the initial state, and Update forwards each frame to
 * the current state. SendEvent switches states through a global event or one of the current
 * state's own events. Every switch calls OnExit on the old state before OnEnter on the new one.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Caltavik.SimpleFsm
{
    /// <summary>
    /// Base for state logic. The machine sets Fsm just before OnEnter and clears it right after
    /// OnExit, so Fsm is non-null only while the state is active.
    /// </summary>
    public abstract class SimpleFsmState
    {

        public SimpleFsmBehaviour Fsm
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the parameter given to BeginFsm or SendEvent, which may be null.
        /// </summary>
        public abstract void OnEnter(object parameter);
        public abstract void OnUpdate();
        public abstract void OnExit();

        public virtual void OnPressBackKey()
        {
        }
    }

    public class SimpleFsmBehaviour : MonoBehaviour
    {
        [Serializable]
        public class GlobalStateInfo
        {
            [SerializeField]
            public string EventName;
            [SerializeField]
            public string StateName;
        }

        [SerializeField]
        private bool executeOnAwake;

        [SerializeField]
        [HideInInspector]
        private StateInfo InitialStateInfo;

        protected StateInfo currentStateInfo;

        [SerializeField]
        [HideInInspector]
        private List<string> elementStrings = new List<string>();

        /// <summary>
        /// Event-to-state pairs that apply whatever state is current; SendEvent checks them before
        /// the current state's own events.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private List<GlobalStateInfo> globalStateInfos = new List<GlobalStateInfo>();

        [SerializeField]
        [HideInInspector]
        private List<StateInfo> stateInfos = new List<StateInfo>();

        protected SimpleFsmState CurrentState
        {
            get { return (currentStateInfo != null) ? currentStateInfo.FsmStateInstance : null; }
        }

        public string CurrentStateName
        {
            get { return (currentStateInfo != null) ? currentStateInfo.Name : string.Empty; }
        }

        public SimpleFsmBehaviour Fsm
        {
            get { return this; }
        } 

        public SimpleFsmBehaviour FsmComponent
        {
            get { return this; }
        }

        public StateInfo ActiveState
        {
            get { return currentStateInfo; }
        }


        #region UnityEngine.MonoBehaviour
        private void Awake()
        {
            if (executeOnAwake)
            {
                BeginFsm();
            }
        }

        /// <summary>
        /// Does nothing when no initial state is set. Calling it again exits the current state and
        /// restarts from the initial one.
        /// </summary>
        public void BeginFsm(object parameter = null)
        {
            if (InitialStateInfo != null)
            {
                ExecuteState(InitialStateInfo, parameter);
            }
        }
        #endregion

        #region State transitions
        private void ExecuteState(StateInfo stateInfo, object parameter = null)
        {
            // When stateInfo is already current, the same cached instance gets OnExit and then
            // OnEnter again.
            ExitCurrentState();

            // The info is recorded even when it yields no state instance, so CurrentStateName
            // reports it while Update and the callbacks do nothing.
            currentStateInfo = stateInfo;
            if (CurrentState != null)
            {
                // Set before OnEnter so the state can already call back into the machine from
                // OnEnter.
                CurrentState.Fsm = this;
                CurrentState.OnEnter(parameter);
            }
        }

        private void ExitCurrentState()
        {
            if (CurrentState != null)
            {
                CurrentState.OnExit();
                CurrentState.Fsm = null;
            }
            currentStateInfo = null;
        }
        #endregion

        #region _
        [Serializable]
        public class StateInfo
        {
            [SerializeField]
            public string Name;
            [SerializeField]
            public List<EventInfo> EventInfos = new List<EventInfo>();
            [SerializeField]
            public string Action;
            /// <summary>
            /// Not serialized, so the cache starts empty after deserialization and is rebuilt by
            /// FsmStateInstance.
            /// </summary>
            [NonSerialized]
            private SimpleFsmState instancedFsmState;

            public SimpleFsmState ActiveAction { get { return FsmStateInstance; } }

            public SimpleFsmState FsmStateInstance
            {
                get
                {
                    if (instancedFsmState == null)
                    {
                        if (string.IsNullOrEmpty(Action))
                        {
                            return null;
                        }
                        // Without an assembly-qualified name, Type.GetType only finds types in the
                        // calling assembly or mscorlib. An unknown name returns null, so no state
                        // runs.
                        Type type = Type.GetType(Action);
                        if (type == null)
                        {
                            return null;
                        }
                        // Needs a public parameterless constructor. Caching means later entries
                        // into this state reuse the same object and its fields.
                        instancedFsmState = (SimpleFsmState)Activator.CreateInstance(type);
                    }
                    return instancedFsmState;
                }
            }

            public void Dispose()
            {
                if (instancedFsmState != null)
                {
                    instancedFsmState.Fsm = null;
                }
                instancedFsmState = null;
            }
        }
        [Serializable]
        public class EventInfo
        {
            [SerializeField]
            public string Name;
            [SerializeField]
            public string NextStateName;
        }
        #endregion

        /// <summary>
        /// Does nothing while no state is current, even for a global event. A global match wins
        /// over the current state's events. An event with an empty or unknown NextStateName leaves
        /// the state unchanged.
        /// </summary>
        public virtual void SendEvent(string eventName, object parameter = null)
        {
            if (currentStateInfo != null)
            {
                var findedGlobalInfo = FindGlobalEventStateInfo(eventName);
                if(findedGlobalInfo != null)
                {
                    ExecuteState(findedGlobalInfo, parameter);
                    return;
                }

                var eventInfo = currentStateInfo.EventInfos.FirstOrDefault(
                    (ev) => (ev.Name == eventName)
                );
				if(eventInfo != null && !string.IsNullOrEmpty( eventInfo.NextStateName ) )
                {
                    // Names match by first occurrence, so a later state with a duplicate name is
                    // never reached.
                    var nextStateInfo = stateInfos.FirstOrDefault(
                        (st) => (st.Name == eventInfo.NextStateName)
                    );
                    if (nextStateInfo != null)
                    {
                        ExecuteState(nextStateInfo, parameter);
                    }
                }
            }
        }

        private StateInfo FindGlobalEventStateInfo( string eventName )
        {
            if((globalStateInfos != null) && (globalStateInfos.Count > 0))
            {
                var globalInfo = globalStateInfos.FirstOrDefault(
                    (globalInfo_) => (globalInfo_.EventName == eventName)
                );
                if(globalInfo != null)
                {
                    // A global event whose StateName matches no state returns null, and SendEvent
                    // then falls through to the current state's events.
                    for (var i = 0; i < stateInfos.Count; ++i)
                    {
                        var stateInfo = stateInfos[i];
                        if(stateInfo.Name == globalInfo.StateName)
                        {
                            return stateInfo;
                        }
                    }
                }
            }

            return null;
        }

        #region UnityEngine.MonoBehaviour
        // Use this for initialization
        private void Start()
        {

        }

        // Update is called once per frame
        private void Update()
        {
            if (CurrentState != null)
            {
                CurrentState.OnUpdate();
            }
        }

        private void OnDestroy()
        {
            // MonoBehaviour
            StopAllCoroutines();

            // OnExit runs before any Dispose, so the active state still has its Fsm reference
            // while it exits.
            ExitCurrentState();

            foreach (var stateInfo in stateInfos)
            {
                stateInfo.Dispose();
            }
        }
        #endregion
    }
}
