// Stand-in for Unity's Instantiate: a deep copy of a GameObject hierarchy, its components and their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace, bool usePose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.IsDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (source == null)
            {
                return original.CloneAsset();
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(source, map, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                if (pair.Key is Transform)
                {
                    ((Transform)pair.Value).CopyValues((Transform)pair.Key);
                }
                else
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";

            // Place the clone while it is still outside the world, so no message runs yet.
            if (!ReferenceEquals(parent, null))
            {
                clone.transform.SetParent(parent, false);
            }
            if (usePose)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            else if (instantiateInWorldSpace && !ReferenceEquals(parent, null))
            {
                clone.transform.position = source.transform.position;
                clone.transform.rotation = source.transform.rotation;
            }

            bool intoAsset = !ReferenceEquals(parent, null) && parent.gameObject.IsAsset;
            if (!intoAsset)
            {
                int scene = ReferenceEquals(parent, null) ? SceneManagement.SceneManager.TargetSceneHandle : parent.gameObject.SceneHandle;
                clone.MakeLiveRecursive(scene);
                if (clone.activeInHierarchy)
                {
                    Player.HierarchyActiveChanged(clone, true);
                }
            }
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Type[] transformType = source.transform is RectTransform ? new Type[] { typeof(RectTransform) } : null;
            GameObject copy = new GameObject(source.name, true, transformType);
            copy.CopyFlagsFrom(source);
            map[source] = copy;
            foreach (Component c in source.ComponentList)
            {
                Component target;
                if (c is Transform)
                {
                    target = copy.transform;
                }
                else
                {
                    target = (Component)Activator.CreateInstance(c.GetType(), true);
                    target.Attach(copy);
                    copy.ComponentList.Add(target);
                }
                map[c] = target;
                pairs.Add(new KeyValuePair<Component, Component>(c, target));
            }
            foreach (Transform child in source.transform.Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map, pairs);
                copy.transform.AddChildRaw(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                CopyDeclaredFields(t, source, target, map, t.Assembly != typeof(Object).Assembly);
            }
        }

        private static void CopyDeclaredFields(Type type, object source, object target, Dictionary<object, object> map, bool scriptType)
        {
            foreach (FieldInfo field in type.GetFields(DeclaredFields))
            {
                if (field.IsLiteral)
                {
                    continue;
                }
                object value = field.GetValue(source);
                // Only plain references are skipped here. A field that Unity does not serialize
                // but that holds a value, string, array, list, delegate or Unity object is still
                // copied, whereas Unity's Instantiate carries over only serialized fields and
                // leaves the rest as the clone's constructor set them.
                if (scriptType && !IsUnitySerialized(field) && IsPlainReference(value))
                {
                    // Unity does not copy such a field: the clone keeps what its own constructor made.
                    continue;
                }
                field.SetValue(target, CopyValue(value, map));
            }
        }

        private static bool IsUnitySerialized(FieldInfo field)
        {
            return !field.IsDefined(typeof(NonSerializedAttribute), false) && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
        }

        // A reference to an ordinary object (a dictionary, a game class ...) that is not copied but shared.
        private static bool IsPlainReference(object value)
        {
            if (value == null || value is string || value is Object || value is Delegate || value is Array)
            {
                return false;
            }
            Type type = value.GetType();
            if (type.IsValueType || IsList(type) || IsEngineValue(type))
            {
                return false;
            }
            return true;
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsEngineValue(Type type)
        {
            return !type.IsValueType && type.Assembly == typeof(Object).Assembly && !typeof(Object).IsAssignableFrom(type)
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            Object unityObject = value as Object;
            if (unityObject != null)
            {
                return map.TryGetValue(unityObject, out mapped) ? mapped : value;
            }
            Delegate callback = value as Delegate;
            if (callback != null)
            {
                // Unity does not serialize delegates, so its clone keeps whatever its own
                // constructor made; this stub copies each delegate and rebinds its listeners to
                // the copies.
                return CopyDelegate(callback, map);
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            // Because the map keeps identity, a non-Unity object reached through two fields comes
            // out as one shared copy here; Unity's serialization gives each field its own copy
            // unless the field uses SerializeReference.
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            Array array = value as Array;
            if (array != null)
            {
                // A multidimensional array is shared with the original here, while Unity does not
                // serialize such arrays, so its clone keeps what its constructor made.
                if (array.Rank != 1)
                {
                    return value;
                }
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return arrayCopy;
            }
            if (IsList(type))
            {
                IList listCopy = (IList)Activator.CreateInstance(type);
                map[value] = listCopy;
                foreach (object item in (IList)value)
                {
                    listCopy.Add(CopyValue(item, map));
                }
                return listCopy;
            }
            if (IsEngineValue(type))
            {
                object copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    CopyDeclaredFields(t, value, copy, map, false);
                }
                return copy;
            }
            return value;
        }

        // A listener bound to an object inside the copy is bound to its copy instead.
        private static Delegate CopyDelegate(Delegate callback, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in callback.GetInvocationList())
            {
                Delegate copy = part;
                object mapped;
                if (part.Target is Object && map.TryGetValue(part.Target, out mapped))
                {
                    copy = Delegate.CreateDelegate(part.GetType(), mapped, part.Method);
                }
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }
}
