// Stand-in for Unity's script message dispatch (Awake, Start, Update ... found by reflection, private included).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static MethodInfo Find(Type type, string message)
        {
            Dictionary<string, MethodInfo> methods;
            lock (_cache)
            {
                if (!_cache.TryGetValue(type, out methods))
                {
                    methods = new Dictionary<string, MethodInfo>();
                    _cache[type] = methods;
                }
                MethodInfo found;
                if (methods.TryGetValue(message, out found))
                {
                    return found;
                }
                found = Lookup(type, message);
                methods[message] = found;
                return found;
            }
        }

        private static MethodInfo Lookup(Type type, string message)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != message || m.IsGenericMethodDefinition || m.IsAbstract)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = m.GetParameters();
                    if (parameters.Length == 0 || (parameters.Length == 1 && parameters[0].ParameterType == typeof(bool)))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // Calls the message if the component's type has it; exceptions are logged, as Unity does.
        internal static void Send(Component target, string message, bool argument = false)
        {
            MethodInfo method = Find(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            object result;
            try
            {
                object[] args = method.GetParameters().Length == 1 ? new object[] { argument } : null;
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            // Any message whose method returns an IEnumerator is started as a coroutine here,
            // Awake and Update included. Unity runs only some messages, such as Start, this way.
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour behaviour = target as MonoBehaviour;
            if (routine != null && behaviour != null && behaviour.gameObject.activeInHierarchy)
            {
                Coroutines.Start(behaviour, routine, method.Name, null);
            }
        }
    }
}
