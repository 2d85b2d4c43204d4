// Stand-in only: fills the unset serialized references of a scene or prefab component with blank objects,
// so that a scene stands as if every reference had been set in the editor.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Placeholders
    {
        private static readonly HashSet<FieldInfo> Empty = new HashSet<FieldInfo>();

        /// <summary>
        /// A field the editor leaves empty in every prefab, since the game sets it at run time to an
        /// object outside the prefab.
        /// </summary>
        public static void LeaveEmpty(Type type, string field)
        {
            Empty.Add(type.GetField(field));
        }

        public static void Fill(Component c)
        {
            Fill(c, new List<Type>());
        }

        private static void Fill(Component c, List<Type> filling)
        {
            Assembly engine = typeof(Object).Assembly;
            filling.Add(c.GetType());
            for (Type t = c.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field) || !typeof(Object).IsAssignableFrom(field.FieldType) || Empty.Contains(field))
                    {
                        continue;
                    }
                    if (!ReferenceEquals(field.GetValue(c), null))
                    {
                        continue;
                    }
                    if (LinksAnotherInstance(c, field.FieldType))
                    {
                        continue;
                    }
                    Object value = Make(field.FieldType, field.Name, c.gameObject, filling);
                    if (!ReferenceEquals(value, null))
                    {
                        field.SetValue(c, value);
                    }
                }
            }
            filling.RemoveAt(filling.Count - 1);
        }

        /// <summary>
        /// In a prefab, a field typed as one of the game's components that the prefab's root
        /// carries links one instance to another (a fence to its neighbour), set at run time: the
        /// editor leaves it empty.
        /// </summary>
        private static bool LinksAnotherInstance(Component c, Type type)
        {
            return c.gameObject.IsAsset && typeof(Component).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly
                && c.transform.root.GetComponent(type) != null;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            // A field hidden from the inspector cannot be set in the editor, so it stays null.
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsDefined(typeof(HideInInspector), true))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        private static Object Make(Type type, string name, GameObject owner, List<Type> filling)
        {
            if (type == typeof(GameObject))
            {
                return NewChild(name, owner, false);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.ContainsGenericParameters)
                {
                    return null;
                }
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    return NewChild(name, owner, type == typeof(RectTransform)).transform;
                }
                GameObject child = NewChild(name, owner, false);
                Component component = child.AddComponent(type);
                if (component is UI.Button)
                {
                    // A button as Unity's editor makes one: with its label as a child Text.
                    NewChild("Text", child, true).AddComponent<UI.Text>();
                }
                if (component != null && type.Assembly != typeof(Object).Assembly && !filling.Contains(type))
                {
                    Fill(component, filling);
                }
                return component;
            }
            if (type.IsAbstract || type.ContainsGenericParameters)
            {
                return null;
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null)
            {
                return null;
            }
            Object asset = (Object)ctor.Invoke(null);
            asset.name = name;
            return asset;
        }

        private static GameObject NewChild(string name, GameObject owner, bool rect)
        {
            rect = rect || owner.transform is RectTransform;
            Type[] components = rect ? new Type[] { typeof(RectTransform) } : null;
            GameObject child = owner.IsAsset ? new GameObject(name, true, components) : new GameObject(name, components);
            child.transform.SetParent(owner.transform, false);
            return child;
        }
    }
}
