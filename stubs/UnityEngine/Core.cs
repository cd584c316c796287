// A plain stand-in for the engine, not the engine: scene objects and components, the messages the
// engine sends by name, coroutines, and the frame step that a host (example/, tests/) calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Components of type T on objects active in the hierarchy, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : class
        {
            var found = new List<T>();
            foreach (var go in GameObject.s_all)
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is T t) found.Add(t);
            return found.ToArray();
        }

        /// <summary>Destroys the object and its children at once: OnDisable, then OnDestroy.</summary>
        public static void Destroy(GameObject obj)
        {
            var subtree = new List<GameObject>();
            obj.Collect(subtree);
            foreach (var go in subtree) go.destroyed = true;
            GameObject.Refresh(obj);
            foreach (var go in subtree)
            {
                foreach (var c in go.components)
                    if (c is Behaviour b && b.awoken) b.Send("OnDestroy");
                GameObject.s_all.Remove(go);
            }
            obj.transform.parent = null;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public int layer;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            s_all.Add(this);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Refresh(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Attach(new T());
            Refresh(this);
            return component;
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in components)
                if (c is T t) return t;
            return null;
        }

        public T GetComponentInParent<T>() where T : class
        {
            T found = null;
            for (var t = transform; found == null && t != null; t = t.parent) found = t.gameObject.GetComponent<T>();
            return found;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return null;
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
            return found;
        }

        /// <summary>Calls the method of that name on every component that has one.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var c in components.ToArray()) c.Send(methodName);
        }

        internal void Collect(List<GameObject> into)
        {
            into.Add(this);
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Collect(into);
        }

        /// <summary>
        /// Brings the behaviours of a subtree in line with their objects: first Awake for each one
        /// newly active in the hierarchy, then OnEnable or OnDisable for each whose state changed.
        /// Each is checked again at its turn, so a message that switches other objects leaves them
        /// consistent.
        /// </summary>
        internal static void Refresh(GameObject root)
        {
            var objects = new List<GameObject>();
            root.Collect(objects);
            var behaviours = new List<Behaviour>();
            foreach (var go in objects)
                foreach (var c in go.components)
                    if (c is Behaviour b) behaviours.Add(b);
            foreach (var b in behaviours) b.Wake();
            foreach (var b in behaviours) b.Sync();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name => gameObject.name;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) where T : class =>
            gameObject.GetComponentInChildren<T>(includeInactive);

        /// <summary>Calls the parameterless method of that name, private or inherited, if there is one.</summary>
        internal void Send(string message)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> _children = new List<Transform>();
        Transform _parent;

        public Vector3 position;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
                GameObject.Refresh(gameObject);
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool awoken, on;

        internal void Wake()
        {
            if (awoken || !gameObject.activeInHierarchy) return;
            awoken = true;
            Send("Awake");
        }

        internal void Sync()
        {
            bool active = gameObject.activeInHierarchy;
            if (active == on) return;
            on = active;
            if (!active) Coroutine.s_running.FindAll(c => c.owner == this).ForEach(c => c.Stop());
            Send(active ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once; Engine.Step resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.Stop();
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();
        internal Behaviour owner;
        internal IEnumerator routine;
        bool stopped;
        int _frame;
        float _resumeAt;

        internal void Resume()
        {
            s_running.Remove(this);
            if (!routine.MoveNext() || stopped) return;
            // yield return null waits for the next frame, WaitForSeconds for its time as well.
            _frame = Time.frameCount;
            _resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            s_running.Add(this);
        }

        internal void Stop()
        {
            stopped = true;
            s_running.Remove(this);
        }

        internal bool Due => _frame < Time.frameCount && _resumeAt <= Time.time;
    }

    /// <summary>The host's frame loop.</summary>
    public static class Engine
    {
        /// <summary>Advances Time, sends Update, resumes the coroutines that are due, then clears the frame's input.</summary>
        public static void Step(float deltaTime)
        {
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var go in GameObject.s_all.ToArray())
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && b.on) b.Send("Update");
            foreach (var coroutine in Coroutine.s_running.ToArray())
                if (Coroutine.s_running.Contains(coroutine) && coroutine.Due) coroutine.Resume();
            Input.EndFrame();
        }
    }
}
