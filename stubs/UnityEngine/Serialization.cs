// Stand-in for the Unity engine's serialization (JsonUtility, Object.Instantiate's copy, and the
// prefab files that Resources and asset bundles build objects from). Unity's field rules: public
// or [SerializeField] fields, not [NonSerialized], readonly or static; [Serializable] classes,
// lists and arrays; no properties. JSON is read and written by Newtonsoft.Json. Not Unity's source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            // Like Unity's, a value of another type than its field leaves the field as it was.
            Error = (sender, args) => args.ErrorContext.Handled = true,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? string.Empty : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Unity's JsonUtility.FromJson refuses types derived from UnityEngine.Object, such as
            // ScriptableObject, and leaves those to FromJsonOverwrite; this stub creates and fills
            // one.
            var created = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, created, settings);
            return created;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        private class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serializer.Fields(objectType).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                if (!property.PropertyType.IsValueType && property.PropertyType != typeof(string))
                {
                    property.ValueProvider = new EmptyWhenNull(property.ValueProvider, property.PropertyType);
                }
                return property;
            }
        }

        /// <summary>Unity writes a null class, list or array field as an empty one.</summary>
        private class EmptyWhenNull : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;

            public EmptyWhenNull(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public object GetValue(object target) =>
                inner.GetValue(target) ?? (type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Serializer.Create(type));

            public void SetValue(object target, object value) => inner.SetValue(target, value);
        }
    }

    /// <summary>Unity's serialized-field rules, the copy that Instantiate makes, and the prefab builder.</summary>
    internal static class Serializer
    {
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        public static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Serializable(field.FieldType)) fields.Add(field);
                }
            }
            fieldCache[type] = fields;
            return fields;
        }

        private static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            // The recursion also accepts arrays of arrays and lists of lists, which Unity's
            // serializer does not store.
            if (type.IsArray) return type.GetArrayRank() == 1 && Serializable(type.GetElementType());
            if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]);
            // .NET structs marked serializable, such as DateTime and decimal, pass this test,
            // though Unity's serializer skips them.
            return type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type != typeof(object);
        }

        /// <summary>A class by its plain name, from the game's assembly first.</summary>
        public static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out var cached)) return cached;
            var found = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a.GetName().Name == "UnityEngine" ? 1 : 2)
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => t.Name == name || t.FullName == name);
            typeCache[name] = found;
            return found;
        }

        #region Instantiate

        public static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)CopyValue(original, map, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            var root = CopyStructure(sourceRoot, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component source) CopyFields(source, pair.Value, map);
            }
            root.name = sourceRoot.name + "(Clone)";
            if (parent != null)
            {
                root.transform.parentTransform = parent;
                parent.children.Add(root.transform);
            }
            Engine.Awaken(root);
            return (Object)map[original];
        }

        private static GameObject CopyStructure(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            map[source] = copy;
            if (!source.activeSelf) copy.SetActive(false);
            copy.components.Clear();
            foreach (var component in source.components.Where(c => !c.isDestroyed))
            {
                var created = (Component)Activator.CreateInstance(component.GetType(), true);
                created.gameObjectRef = copy;
                copy.components.Add(created);
                map[component] = created;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyStructure(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var field in Fields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, false));
            }
        }

        /// <summary>
        /// References to objects inside the copied hierarchy point at the copies; others stay.
        /// </summary>
        private static object CopyValue(object value, Dictionary<object, object> map, bool copyObject)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (value is Object reference && !copyObject)
            {
                return map.TryGetValue(reference, out var mapped) ? mapped : reference;
            }
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, false), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map, false));
                return copy;
            }
            var created = Create(type);
            CopyFields(value, created, map);
            return created;
        }

        internal static object Create(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        #endregion

        #region Prefab files

        /// <summary>
        /// Builds an asset of the given type from its prefab JSON: its serialized fields, and for a
        /// component its object with the keys "$children" (child objects, each with "$type"),
        /// "$components" (more components on the same object), "$name", "$layer", "$active",
        /// "$position", "$scale". A field of an Object type takes a resource path (a string) or an inline
        /// object, placed under the part that its "$parent" names (a path from the object, to a part
        /// built before it); a component field left out gets a blank child carrying that component. Every
        /// object it makes has a RectTransform, which places a world object as a Transform does.
        /// </summary>
        public static Object Build(Type type, JObject json, string assetName)
        {
            if (typeof(Component).IsAssignableFrom(type))
            {
                var gameObject = new GameObject(assetName, true);
                var component = BuildOn(gameObject, type, json, new List<Type>());
                foreach (var animator in gameObject.GetComponentsInChildren<Animator>(true))
                {
                    // In a Unity prefab, an Animator without a controller keeps null; here every
                    // such Animator gets a blank controller named after the asset.
                    if (animator.runtimeAnimatorController == null)
                        animator.runtimeAnimatorController = new RuntimeAnimatorController { name = assetName };
                }
                return component;
            }
            var created = (Object)Create(type);
            created.name = assetName;
            Populate(created, json, null, new List<Type>());
            return created;
        }

        private static Component BuildOn(GameObject gameObject, Type type, JObject json, List<Type> building, Component onto = null)
        {
            gameObject.AddComponent(typeof(RectTransform));
            var component = onto ?? gameObject.GetComponent(type) ?? gameObject.AddComponent(type);
            if (json.TryGetValue("$name", out var name)) gameObject.name = (string)name;
            if (json.TryGetValue("$layer", out var layer)) gameObject.layer = LayerMask.NameToLayer((string)layer);
            if (json.TryGetValue("$position", out var position)) gameObject.transform.localPosition = position.ToObject<Vector3>();
            if (json.TryGetValue("$scale", out var scale)) gameObject.transform.localScale = scale.ToObject<Vector3>();
            building.Add(type);
            if (json.TryGetValue("$components", out var extra))
            {
                // Each entry fills a component of its type that no entry filled yet, else a new one.
                var filled = new List<Component> { component };
                foreach (JObject more in extra)
                {
                    var moreType = FindType((string)more["$type"]);
                    var free = gameObject.components.FirstOrDefault(c => moreType.IsInstanceOfType(c) && !filled.Contains(c));
                    filled.Add(BuildOn(gameObject, moreType, more, building, free ?? gameObject.AddComponent(moreType)));
                }
            }
            if (json.TryGetValue("$children", out var children))
            {
                foreach (JObject childJson in children) BuildChild(gameObject, FindType((string)childJson["$type"]), childJson, "child", building);
            }
            Populate(component, json, gameObject, building);
            building.Remove(type);
            if (json.TryGetValue("$active", out var active) && !(bool)active) gameObject.SetActive(false);
            return component;
        }

        private static Component BuildChild(GameObject parent, Type type, JObject json, string name, List<Type> building)
        {
            var child = new GameObject(name, true);
            child.transform.parentTransform = parent.transform;
            parent.transform.children.Add(child.transform);
            return BuildOn(child, type, json, building);
        }

        /// <summary>
        /// Sets the fields the JSON gives. As in Unity, a left-out array or list is empty and a
        /// left-out serializable class is a fresh instance; a left-out component or GameObject
        /// field of a prefab gets a blank child.
        /// </summary>
        private static void Populate(object target, JObject json, GameObject owner, List<Type> building)
        {
            foreach (var field in Fields(target.GetType()))
            {
                var type = field.FieldType;
                var value = field.GetValue(target);
                if (json != null && json.TryGetValue(field.Name, out var token))
                {
                    field.SetValue(target, Read(type, token, value, owner, field.Name, building));
                }
                else if (value != null || building.Contains(type))
                {
                    if (value != null && !(value is Object) && !(value is string) && !(value is IEnumerable) && type.IsClass) Populate(value, null, owner, building);
                }
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    // In a Unity prefab, a component reference left unset stays null; here it gets
                    // a new blank child named after the field that carries that component, unless
                    // the field's type is abstract or no owning object is given.
                    if (owner != null && !type.IsAbstract) field.SetValue(target, BuildChild(owner, type, new JObject(), field.Name, building));
                }
                else if (type == typeof(GameObject))
                {
                    // In the same way, a GameObject field that the JSON leaves out gets a new
                    // blank child instead of Unity's null.
                    if (owner != null) field.SetValue(target, BuildChild(owner, typeof(RectTransform), new JObject(), field.Name, building).gameObject);
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType)
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type))
                {
                    var created = Create(type);
                    building.Add(type);
                    Populate(created, null, owner, building);
                    building.Remove(type);
                    field.SetValue(target, created);
                }
            }
        }

        private static object Read(Type type, JToken token, object existing, GameObject owner, string name, List<Type> building)
        {
            if (token.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (token.Type == JTokenType.String) return Resources.Load((string)token, type);
                var json = (JObject)token;
                var actual = json.TryGetValue("$type", out var typeName) ? FindType((string)typeName) : type;
                if (owner != null && json.TryGetValue("$parent", out var parent)) owner = owner.transform.Find((string)parent).gameObject;
                if (owner != null && typeof(Component).IsAssignableFrom(actual)) return BuildChild(owner, actual, json, name, building);
                if (owner != null && actual == typeof(GameObject)) return BuildChild(owner, typeof(RectTransform), json, name, building).gameObject;
                return Build(actual, json, name);
            }
            if (type.IsArray)
            {
                var items = ((JArray)token).Select(t => Read(type.GetElementType(), t, null, owner, name, building)).ToList();
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (JArray)token) list.Add(Read(type.GetGenericArguments()[0], item, null, owner, name, building));
                return list;
            }
            if (token is JObject objectToken && type.Namespace != "UnityEngine" && !type.IsPrimitive)
            {
                var instance = existing ?? Create(type);
                Populate(instance, objectToken, owner, building);
                return instance;
            }
            return token.ToObject(type);
        }

        #endregion
    }
}
