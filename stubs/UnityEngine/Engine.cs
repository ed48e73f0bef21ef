// Stand-in for the Unity engine's player loop. Not a Unity API: the host (example/, tests) drives
// it with Engine.Frame. It sends the MonoBehaviour messages (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy), runs coroutines, destroys objects at the end of the
// frame and logs an exception thrown out of a message as LogType.Exception, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();

        /// <summary>Every live GameObject in the scene, parents before children.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            return sceneObjects.Where(o => !o.isDestroyed && o.transform.parentTransform == null)
                .SelectMany(Walk).ToList();
        }

        private static IEnumerable<GameObject> Walk(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
            {
                foreach (var o in Walk(child.gameObject)) yield return o;
            }
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            var behaviours = LiveBehaviours();
            foreach (var behaviour in behaviours.Where(b => !b.started && Runs(b)))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            // FixedUpdate and the physics step run exactly once per frame, whatever deltaTime is,
            // unlike Unity, which runs them zero or more times per frame at a fixed timestep.
            foreach (var behaviour in behaviours.Where(b => b.started && Runs(b))) Send(behaviour, "FixedUpdate");
            Physics2D.Step();
            foreach (var behaviour in behaviours.Where(b => b.started && Runs(b))) Send(behaviour, "Update");
            foreach (var driven in SceneObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<IFrameDriven>().ToList())
            {
                if (driven is Behaviour behaviour && !behaviour.enabled) continue;
                try
                {
                    driven.Tick();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            foreach (var behaviour in behaviours.Where(b => !b.isDestroyed && b.gameObject.activeInHierarchy))
            {
                foreach (var coroutine in behaviour.coroutines.ToList()) StepCoroutine(coroutine, false);
            }
            foreach (var behaviour in behaviours.Where(b => b.started && Runs(b))) Send(behaviour, "LateUpdate");
            Input.EndFrame();
            ProcessDestroyQueue();
        }

        /// <summary>Runs frames of deltaTime seconds for the given time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>Destroys every object and clears the engine's state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var gameObject in sceneObjects.ToList()) DestroyNow(gameObject);
            sceneObjects.Clear();
            pendingDestroy.Clear();
            Time.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            Application.ClearLogCallbacks();
        }

        private static List<MonoBehaviour> LiveBehaviours() =>
            SceneObjects().SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        private static bool Runs(MonoBehaviour behaviour) =>
            !behaviour.isDestroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        internal static void Register(GameObject gameObject)
        {
            if (!gameObject.isAsset) sceneObjects.Add(gameObject);
        }

        /// <summary>The first message of that name declared on the type or its bases, or null.</summary>
        internal static MethodInfo FindMessage(Type type, string message)
        {
            var key = type.FullName + "::" + message;
            if (messageCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
            }
            messageCache[key] = found;
            return found;
        }

        /// <summary>Sends a message; an exception is logged as Unity logs it, and the frame goes on.</summary>
        public static void Send(Component target, string message, object argument = null)
        {
            var method = FindMessage(target.GetType(), message);
            if (method == null) return;
            try
            {
                // A Start or other message declared to return IEnumerator is invoked and its
                // enumerator is dropped, so the body of such an iterator never runs, unlike Unity,
                // which starts it as a coroutine.
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (component is MonoBehaviour behaviour && component.gameObject.activeInHierarchy) Activate(behaviour);
        }

        private static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.enableSent && !behaviour.isDestroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.enableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour behaviour)
        {
            if (behaviour.enableSent)
            {
                behaviour.enableSent = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mono) || !mono.awoken || !mono.gameObject.activeInHierarchy) return;
            if (mono.enabled) Activate(mono);
            else Deactivate(mono);
        }

        /// <summary>The activeInHierarchy of an object and its children, taken before a change.</summary>
        internal static List<KeyValuePair<GameObject, bool>> ActiveStates(GameObject root) =>
            Walk(root).Select(o => new KeyValuePair<GameObject, bool>(o, o.activeInHierarchy)).ToList();

        /// <summary>Sends Awake/OnEnable or OnDisable to what a change switched on or off.</summary>
        internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
        {
            foreach (var pair in before)
            {
                var nowActive = pair.Key.activeInHierarchy;
                if (nowActive == pair.Value) continue;
                foreach (var behaviour in pair.Key.components.OfType<MonoBehaviour>().ToList())
                {
                    if (nowActive) Activate(behaviour);
                    else
                    {
                        Deactivate(behaviour);
                        behaviour.StopAllCoroutines();
                    }
                }
            }
        }

        /// <summary>Makes a freshly built or copied object live: Awake and OnEnable where it is active.</summary>
        internal static void Awaken(GameObject root)
        {
            foreach (var gameObject in Walk(root).ToList())
            {
                if (!gameObject.activeInHierarchy) continue;
                foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) Activate(behaviour);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(target, Time.time + delay));
        }

        private static void ProcessDestroyQueue()
        {
            var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
            foreach (var pair in due)
            {
                pendingDestroy.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.isDestroyed) return;
            if (target is GameObject gameObject)
            {
                foreach (var child in Walk(gameObject).Reverse().ToList()) DestroyComponents(child);
                gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
                foreach (var o in Walk(gameObject).ToList()) o.isDestroyed = true;
                sceneObjects.RemoveAll(o => o.isDestroyed);
            }
            else if (target is Component component && !(target is Transform))
            {
                if (component is MonoBehaviour behaviour) DestroyBehaviour(behaviour);
                component.isDestroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                // A Transform reaches this branch and is only flagged destroyed while it stays in
                // its object's component list, unlike Unity, which refuses to destroy a Transform
                // and logs an error.
                target.isDestroyed = true;
            }
        }

        private static void DestroyComponents(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) DestroyBehaviour(behaviour);
            foreach (var component in gameObject.components) component.isDestroyed = true;
        }

        private static void DestroyBehaviour(MonoBehaviour behaviour)
        {
            if (behaviour.isDestroyed) return;
            Deactivate(behaviour);
            if (behaviour.awoken) Send(behaviour, "OnDestroy");
            behaviour.StopAllCoroutines();
        }

        /// <summary>
        /// Advances a coroutine as far as it goes this frame. A nested enumerator runs at once; a
        /// yielded CustomYieldInstruction is an enumerator too, so it is polled every frame.
        /// </summary>
        internal static void StepCoroutine(Coroutine coroutine, bool starting)
        {
            if (coroutine.done || (!starting && coroutine.lastFrame == Time.frameCount)) return;
            if (!starting && !coroutine.Ready()) return;
            coroutine.lastFrame = Time.frameCount;
            try
            {
                while (coroutine.stack.Count > 0)
                {
                    var top = coroutine.stack.Peek();
                    if (!top.MoveNext())
                    {
                        coroutine.stack.Pop();
                        continue;
                    }
                    var current = top.Current;
                    if (current is System.Collections.IEnumerator nested)
                    {
                        coroutine.stack.Push(nested);
                        continue;
                    }
                    coroutine.Wait(current);
                    return;
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            coroutine.done = true;
            coroutine.owner.coroutines.Remove(coroutine);
        }
    }
}
