// Stand-in for the Unity engine (UnityEngine.Object, ScriptableObject and the serialization
// attributes): plain behaviour for running the game's code outside Unity; not Unity's source.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        internal bool isDestroyed;

        public string name
        {
            get { return this is Component component && !ReferenceEquals(component.gameObject, null) ? component.gameObject.name : objectName; }
            set
            {
                if (this is Component component && !ReferenceEquals(component.gameObject, null)) component.gameObject.name = value;
                else objectName = value;
            }
        }

        public int GetInstanceID() => instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent);

        /// <summary>The copy keeps its local values under the parent; worldPositionStays false is the only use.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Serializer.Instantiate(original, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (var gameObject in Engine.SceneObjects())
            {
                if (!gameObject.activeInHierarchy) continue;
                var found = gameObject.GetComponent(type);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>A data asset; Resources and asset bundles build it from its serialized fields.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Unity logs an error and returns null for a type that is abstract or not a
        /// ScriptableObject; here Activator.CreateInstance or the cast throws instead.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
