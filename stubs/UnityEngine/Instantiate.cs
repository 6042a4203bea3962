// Stand-in for the engine's Object.Instantiate: a deep copy of a GameObject tree with its
// components. Serialized fields (public or [SerializeField]) are copied as the engine would;
// references to objects inside the copied tree point at their copies; each copy has its own lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original, null);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject root = (original as GameObject) ?? (original as Component)?.gameObject;
            if (root == null) throw new ArgumentException("Can't instantiate " + original);
            var map = new Dictionary<Object, Object>();
            bool loading = EngineLoop.Loading;
            EngineLoop.BeginLoading();
            GameObject copy = CopyTree(root, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                CopyFields(pair.Key, pair.Value, map);
            copy.transform.SetParent(parent, false);
            copy.name = root.name + "(Clone)";
            if (!loading) EngineLoop.EndLoading();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform) && !c.isDestroyed))
                map[c] = copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
                        yield return f;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b) ((Behaviour)target).enabled = b.enabled;
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy; Unity's serializer does not keep null in
                // fields of a serializable class, array or List type, and fills them with a new
                // empty instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object copy) ? copy : o;
                case string _: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case Networking.SyncListBase syncList:
                    var newSyncList = (Networking.SyncListBase)Activator.CreateInstance(value.GetType());
                    foreach (var item in syncList.Items) newSyncList.Items.Add(CopyValue(item, map));
                    return newSyncList;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = Activator.CreateInstance(type, true);
                foreach (var f in SerializedFields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
