// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Resources) and its frame loop: a plain in-process scene, no rendering.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Every live object in creation order; Resources and the frame loop read it.</summary>
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;
        private string _name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value; }

        public static void Destroy(Object obj)
        {
            // Destruction happens at once here, including children and OnDestroy. Unity destroys
            // at the end of the current frame, so there the object still compares non-null until
            // then.
            if (obj != null) obj.Destroyed();
        }

        internal virtual void Destroyed() => Kill();

        /// <summary>A destroyed object's members can't be used, as in the engine.</summary>
        internal void CheckAlive()
        {
            if (_destroyed) throw new MissingReferenceException("The " + GetType().Name + " has been destroyed but is still used.");
        }

        internal void Kill()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Identity, before and after Destroy, so objects stay usable as dictionary keys.
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            foreach (Type type in components)
                if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and runs its Awake at once.</summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            (c as MonoBehaviour)?.Send("Awake");
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Children first, then this object's components (OnDestroy for scripts), then the object.</summary>
        internal override void Destroyed()
        {
            foreach (Transform child in transform.Children.ToArray()) Destroy(child.gameObject);
            foreach (Component c in Components.ToArray())
            {
                (c as MonoBehaviour)?.Send("OnDestroy");
                c.Kill();
            }
            transform.SetParent(null, false);
            Kill();
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject
        {
            get { CheckAlive(); return _gameObject; }
            internal set => _gameObject = value;
        }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>()
        {
            foreach (Component c in gameObject.Components)
                if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in gameObject.Components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(transform, includeInactive, result);
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.Components)
                if (c is T x) result.Add(x);
            foreach (Transform child in t.Children) Collect(child, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>A Transform goes only with its GameObject.</summary>
        internal override void Destroyed()
        {
            // Destroying a Transform is silently ignored here, whereas Unity refuses it and logs
            // an error.
            if (this is Transform) return;
            (this as MonoBehaviour)?.Send("OnDestroy");
            gameObject.Components.Remove(this);
            Kill();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set { CheckAlive(); _enabled = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message method (Awake, Update, OnDestroy) declared on the script or a base
        /// class; an exception in it is logged and the engine goes on.</summary>
        internal void Send(string message)
        {
            Type type = GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { System.Console.Error.WriteLine(e.InnerException); }
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Object.Live)
                if (o is T t) list.Add(t);
            return list.ToArray();
        }
    }

    /// <summary>The engine's own loop, which the example and the tests drive: one call, one frame.</summary>
    public static class EngineLoop
    {
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            foreach (MonoBehaviour b in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
                if (b != null && b.enabled && b.gameObject.activeInHierarchy) b.Send("Update");
        }

        /// <summary>Destroys every object in the scene, as loading an empty scene does.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go != null && go.transform.parent == null) Object.Destroy(go);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            unscaledTime += dt;
            frameCount++;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size here, whereas Unity reports the actual window or screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode
    {
        None = 0,
        P = 112,
        F8 = 289,
    }
}
