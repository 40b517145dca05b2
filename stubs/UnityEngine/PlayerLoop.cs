// Stand-in for the engine's player loop: the part of Unity that sends the scripts' messages
// (Awake, OnEnable, Start, Update, OnDisable, OnApplicationQuit), runs coroutines, copies
// hierarchies for Instantiate and destroys objects at the end of the frame. The host calls
// LoadScene once the scene is built, then RunFrame for each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static bool sceneLoaded;

        public static int frameCount { get; private set; }
        public static bool quitting { get; private set; }

        internal static float time
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        /// <summary>The scene's root objects, in the order they were made.</summary>
        public static IList<GameObject> Roots
        {
            get { return roots.AsReadOnly(); }
        }

        /// <summary>Forgets the scene, so that a new one can be built (each test builds its own).</summary>
        public static void Reset()
        {
            roots.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            sceneLoaded = false;
            quitting = false;
        }

        /// <summary>The scene is built: every active object gets Awake and OnEnable.</summary>
        public static void LoadScene()
        {
            sceneLoaded = true;
            foreach (GameObject root in new List<GameObject>(roots))
            {
                Sync(root);
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (!roots.Contains(go))
            {
                roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        /// <summary>Sends Awake, OnEnable and OnDisable to the behaviours under go whose state changed.</summary>
        internal static void Sync(GameObject go)
        {
            if (!sceneLoaded || go.destroyed)
            {
                return;
            }
            bool live = go.activeInHierarchy;
            foreach (Component c in new List<Component>(go.components))
            {
                if (!(c is Behaviour b) || b.destroyed)
                {
                    continue;
                }
                if (live && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                bool shouldBeEnabled = live && b.enabled && go.activeInHierarchy;
                if (shouldBeEnabled && !b.enabledState)
                {
                    b.enabledState = true;
                    Send(b, "OnEnable");
                }
                else if (!shouldBeEnabled && b.enabledState)
                {
                    b.enabledState = false;
                    if (!go.activeInHierarchy)
                    {
                        StopCoroutines(b as MonoBehaviour, null);
                    }
                    Send(b, "OnDisable");
                }
            }
            foreach (Transform child in new List<Transform>(go.transform.children))
            {
                Sync(child.gameObject);
            }
        }

        private static object Send(Behaviour b, string message)
        {
            MethodInfo method = FindMessage(b.GetType(), message);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (!messages.TryGetValue((type, message), out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = found;
            }
            return found;
        }

        private static List<Behaviour> LiveBehaviours()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject root in new List<GameObject>(roots))
            {
                foreach (Behaviour b in root.GetComponentsInChildren<Behaviour>())
                {
                    if (b.enabledState)
                    {
                        list.Add(b);
                    }
                }
            }
            return list;
        }

        /// <summary>One frame: Start where due, Update, coroutines, then the frame's destroys.</summary>
        public static void RunFrame()
        {
            // A frame sends no FixedUpdate or LateUpdate message, unlike Unity, which sends these
            // to enabled behaviours as well.
            frameCount++;
            foreach (Behaviour b in LiveBehaviours())
            {
                if (!b.started && b.enabledState && !b.destroyed)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine)
                    {
                        StartCoroutine((MonoBehaviour)b, routine);
                    }
                }
            }
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.started && b.enabledState && !b.destroyed)
                {
                    Send(b, "Update");
                }
            }
            foreach (Coroutine c in new List<Coroutine>(coroutines))
            {
                if (!c.done && c.Ready())
                {
                    Step(c);
                }
            }
            FlushDestroyed();
        }

        public static void Quit()
        {
            if (quitting)
            {
                return;
            }
            quitting = true;
            foreach (Behaviour b in LiveBehaviours())
            {
                Send(b, "OnApplicationQuit");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in new List<Coroutine>(coroutines))
            {
                if (c.owner == (object)owner && (methodName == null || c.methodName == methodName))
                {
                    Finish(c);
                }
            }
        }

        private static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                Finish(c);
                return;
            }
            object current = c.routine.Current;
            if (current is IEnumerator nested)
            {
                current = StartCoroutine(c.owner, nested);
            }
            c.Wait(current, frameCount + 1);
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void FlushDestroyed()
        {
            // Neither branch below sends OnDestroy, unlike Unity, which sends it to each destroyed
            // behaviour that got Awake.
            List<Object> due = new List<Object>(pendingDestroy);
            pendingDestroy.Clear();
            foreach (Object obj in due)
            {
                GameObject go = obj as GameObject;
                if (go != null)
                {
                    go.SetActive(false);
                    if (go.transform.parent != null)
                    {
                        go.transform.parent.children.Remove(go.transform);
                    }
                    roots.Remove(go);
                    MarkDestroyed(go);
                }
                else if (obj is Component c && !c.destroyed)
                {
                    if (c is Behaviour b)
                    {
                        b.enabled = false;
                    }
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                StopCoroutines(c as MonoBehaviour, null);
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        /// <summary>
        /// Copies original's whole hierarchy under parent (as its last child). Each component is
        /// made anew and gets the serialized fields of its original (public or [SerializeField]):
        /// references into the copied hierarchy point at the copies, events start without
        /// listeners, lists are copied.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.transform.SetParent(parent);
            return (T)map[original];
        }

        private static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            bool wasLoaded = sceneLoaded;
            sceneLoaded = false;
            // The copy keeps the source's name, unlike Unity, which appends (Clone) to the name of
            // an instantiated object.
            GameObject copy = new GameObject(source.name);
            sceneLoaded = wasLoaded;
            roots.Remove(copy);
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                {
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(cc);
                    map[c] = cc;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyObjects(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without SerializeField are skipped, Behaviour's enabled flag
                    // among them, so a copy of a disabled behaviour comes out enabled, unlike
                    // Unity, which copies that flag.
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    object value = f.GetValue(from);
                    if (value is Object o)
                    {
                        f.SetValue(to, map.TryGetValue(o, out Object mapped) ? mapped : o);
                    }
                    else if (value is IList list && !(value is Array))
                    {
                        IList newList = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            newList.Add(item is Object io && map.TryGetValue(io, out Object m) ? m : item);
                        }
                        f.SetValue(to, newList);
                    }
                    else if (value == null || value is string || value.GetType().IsValueType)
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }
    }
}
