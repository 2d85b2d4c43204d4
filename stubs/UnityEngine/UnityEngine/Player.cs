// Stand-in only: the player loop that Unity runs (frames, messages, destroys); the host and tests drive it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float Rate;
        }

        private sealed class TimedDestroy
        {
            public Object Target;
            public float Time;
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly HashSet<GameObject> _objectSet = new HashSet<GameObject>();
        private static readonly List<Component> _live = new List<Component>();
        private static readonly List<Component> _pendingStart = new List<Component>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly List<TimedDestroy> _timedDestroy = new List<TimedDestroy>();
        private static readonly List<Invocation> _invokes = new List<Invocation>();
        private static float _fixedAccumulator;

        internal static bool InEndOfFrame;
        internal static int FixedStep;

        // Stand-in only: lets other parts of the stand-in clear their own state on Reset().
        internal static event Action Resetting;

        public static bool IsQuitting { get; private set; }

        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.ProcessPending();
            for (int i = _timedDestroy.Count - 1; i >= 0; i--)
            {
                if (_timedDestroy[i].Time <= Time.time)
                {
                    ScheduleDestroy(_timedDestroy[i].Target, 0f);
                    _timedDestroy.RemoveAt(i);
                }
            }
            RunPendingStarts();

            // The fixed-step budget is capped at a fixed 0.3333333 s a frame, the default of
            // Unity's Time.maximumDeltaTime. In Unity the cap follows that setting, which a game
            // can change.
            _fixedAccumulator += Math.Min(Time.deltaTime, 0.3333333f);
            while (Time.fixedDeltaTime > 0f && _fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                FixedStep++;
                Coroutines.RunFixedPhase();
            }

            SendToAll("Update");
            RunInvokes();
            Coroutines.RunUpdatePhase();
            SendToAll("LateUpdate");

            InEndOfFrame = true;
            try
            {
                Coroutines.RunEndOfFramePhase();
            }
            finally
            {
                InEndOfFrame = false;
            }
            // Objects passed to Destroy with no delay during Update or LateUpdate are still alive
            // while end-of-frame coroutines run, because pending destroys only happen here. In
            // Unity they are destroyed before rendering, so they are already gone when
            // WaitForEndOfFrame resumes.
            RunDestroys();
            Input.EndFrame();
        }

        public static void Run(float seconds, float step = 0.02f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end && !IsQuitting)
            {
                Frame(step);
            }
        }

        // Runs frames until done() holds or timeoutSeconds of game time have passed; sleeps 1 ms a frame so
        // that work on other threads (network) gets real time.
        public static bool RunUntil(Func<bool> done, float timeoutSeconds, float step = 0.02f)
        {
            float end = Time.unscaledTime + timeoutSeconds;
            while (!done())
            {
                if (Time.unscaledTime >= end || IsQuitting)
                {
                    return done();
                }
                Frame(step);
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Pause(bool paused)
        {
            foreach (Component c in _live.ToArray())
            {
                if (!c.IsDestroyed && c.gameObject.activeInHierarchy)
                {
                    Messages.Send(c, "OnApplicationPause", paused);
                    Messages.Send(c, "OnApplicationFocus", !paused);
                }
            }
        }

        public static void Quit()
        {
            foreach (Component c in _live.ToArray())
            {
                if (!c.IsDestroyed && c.gameObject.activeInHierarchy)
                {
                    Messages.Send(c, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
            IsQuitting = true;
        }

        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.IsDestroyed && ReferenceEquals(go.transform.parent, null))
                {
                    DestroyNow(go);
                }
            }
            _objects.Clear();
            _objectSet.Clear();
            _live.Clear();
            _pendingStart.Clear();
            _pendingDestroy.Clear();
            _timedDestroy.Clear();
            _invokes.Clear();
            Coroutines.Clear();
            _fixedAccumulator = 0f;
            FixedStep = 0;
            InEndOfFrame = false;
            IsQuitting = false;
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Resources.Reset();
            Input.Reset();
            Action resetting = Resetting;
            if (resetting != null)
            {
                resetting();
            }
        }

        // ---- objects ----

        internal static void RegisterObject(GameObject go)
        {
            if (_objectSet.Add(go))
            {
                _objects.Add(go);
            }
        }

        internal static void UnregisterObject(GameObject go)
        {
            if (_objectSet.Remove(go))
            {
                _objects.Remove(go);
            }
        }

        internal static GameObject[] AllObjects()
        {
            return _objects.ToArray();
        }

        internal static IEnumerable<Object> FindLive(Type type, bool firstOnly)
        {
            foreach (GameObject go in AllObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.ComponentList.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- lifecycle ----

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go, true);
            }
        }

        private static void ActivateTree(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.ComponentList.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                ActivateComponent(c);
            }
            foreach (Transform child in go.transform.Children.ToArray())
            {
                ActivateTree(child.gameObject);
            }
        }

        private static void DeactivateTree(GameObject go, bool isTop)
        {
            if (!isTop && !go.activeSelf)
            {
                return;
            }
            foreach (Component c in go.ComponentList.ToArray())
            {
                DisableComponent(c, true);
            }
            foreach (Transform child in go.transform.Children.ToArray())
            {
                DeactivateTree(child.gameObject, false);
            }
        }

        internal static void ActivateComponent(Component c)
        {
            if (c.IsDestroyed || c is Transform)
            {
                return;
            }
            GameObject go = c.gameObject;
            if (!c.Awoken)
            {
                c.Awoken = true;
                _live.Add(c);
                Messages.Send(c, "Awake");
                if (c.IsDestroyed || !go.activeInHierarchy)
                {
                    return;
                }
            }
            Behaviour behaviour = c as Behaviour;
            if (behaviour != null && !behaviour.enabled)
            {
                return;
            }
            if (!c.EnableCalled)
            {
                c.EnableCalled = true;
                Messages.Send(c, "OnEnable");
            }
            if (!c.Started && !c.StartQueued)
            {
                c.StartQueued = true;
                _pendingStart.Add(c);
            }
        }

        internal static void DisableComponent(Component c, bool stopCoroutines)
        {
            if (c.EnableCalled)
            {
                c.EnableCalled = false;
                Messages.Send(c, "OnDisable");
            }
            MonoBehaviour behaviour = c as MonoBehaviour;
            if (stopCoroutines && behaviour != null)
            {
                Coroutines.Stop(behaviour, co => true);
            }
        }

        private static void RunPendingStarts()
        {
            while (_pendingStart.Count > 0)
            {
                Component[] batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (Component c in batch)
                {
                    c.StartQueued = false;
                    if (c.IsDestroyed || c.Started || !c.EnableCalled)
                    {
                        continue;
                    }
                    c.Started = true;
                    Messages.Send(c, "Start");
                }
            }
        }

        private static void SendToAll(string message)
        {
            foreach (Component c in _live.ToArray())
            {
                if (c.Started && c.EnableCalled && !c.IsDestroyed && Messages.Find(c.GetType(), message) != null)
                {
                    Messages.Send(c, message);
                }
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float rate)
        {
            Invocation invocation = new Invocation();
            invocation.Owner = owner;
            invocation.MethodName = methodName;
            invocation.Time = Time.time + time;
            invocation.Rate = rate;
            _invokes.Add(invocation);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            _invokes.RemoveAll(i => ReferenceEquals(i.Owner, owner) && (methodName == null || i.MethodName == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return _invokes.Exists(i => ReferenceEquals(i.Owner, owner) && (methodName == null || i.MethodName == methodName));
        }

        private static void RunInvokes()
        {
            foreach (Invocation invocation in _invokes.ToArray())
            {
                if (invocation.Owner.IsDestroyed)
                {
                    _invokes.Remove(invocation);
                    continue;
                }
                if (invocation.Time > Time.time || !_invokes.Contains(invocation))
                {
                    continue;
                }
                if (invocation.Rate > 0f)
                {
                    invocation.Time += invocation.Rate;
                }
                else
                {
                    _invokes.Remove(invocation);
                }
                System.Reflection.MethodInfo method = MonoBehaviour.FindMethod(invocation.Owner.GetType(), invocation.MethodName);
                if (method == null || method.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + invocation.Owner.GetType().Name + "." + invocation.MethodName + " couldn't be called.");
                    continue;
                }
                try
                {
                    method.Invoke(invocation.Owner, null);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                TimedDestroy timed = new TimedDestroy();
                timed.Target = obj;
                timed.Time = Time.time + t;
                _timedDestroy.Add(timed);
                return;
            }
            if (!_pendingDestroy.Contains(obj))
            {
                _pendingDestroy.Add(obj);
            }
        }

        private static void RunDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                Object[] batch = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    if (!obj.IsDestroyed)
                    {
                        DestroyNow(obj);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    DeactivateTree(go, true);
                }
                Transform parent = go.transform.parent;
                if (!ReferenceEquals(parent, null))
                {
                    parent.Children.Remove(go.transform);
                }
                DestroyTree(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DisableComponent(c, true);
                if (c.Awoken)
                {
                    Messages.Send(c, "OnDestroy");
                }
                ForgetComponent(c);
                c.gameObject.RemoveComponent(c);
                return;
            }
            obj.MarkDestroyed();
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.Children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component c in go.ComponentList.ToArray())
            {
                if (c.Awoken && !c.IsDestroyed)
                {
                    Messages.Send(c, "OnDestroy");
                }
            }
            foreach (Component c in go.ComponentList.ToArray())
            {
                ForgetComponent(c);
            }
            UnregisterObject(go);
            go.MarkDestroyed();
        }

        private static void ForgetComponent(Component c)
        {
            c.MarkDestroyed();
            c.EnableCalled = false;
            _live.Remove(c);
            MonoBehaviour behaviour = c as MonoBehaviour;
            if (behaviour != null)
            {
                Coroutines.Stop(behaviour, co => true);
                CancelInvoke(behaviour, null);
            }
        }
    }
}
