// Stands in for the Unity engine: objects, game objects, components and behaviours, with
// Unity's lifetime rules (Awake at AddComponent, Update once a frame in the order added,
// OnDestroy on destroy, a destroyed object equal to null).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Component c in Engine.LiveComponents())
            {
                T t = c as T;
                if (t != null) found.Add(t);
            }
            return found.ToArray();
        }

        public static void Destroy(Object obj)
        {
            // Destroys at once, unlike Unity, which finishes a destroy after the current frame's
            // Update.
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null) go.DestroyAll();
            else ((Component)obj).DestroySelf();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.Kept = true;
        }

        internal void MarkDestroyed() { _destroyed = true; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return this == other as Object; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool Kept;

        /// <summary>
        /// The name is dropped in this stub, unlike Unity, which stores it.
        /// </summary>
        public GameObject(string name)
        {
            Engine.GameObjects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            Components.Add(c);
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                Engine.Behaviours.Add(b);
                b.Send("Awake");
            }
            return c;
        }

        internal void DestroyAll()
        {
            Engine.GameObjects.Remove(this);
            foreach (Component c in Components.ToArray()) c.DestroySelf();
            MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal void DestroySelf()
        {
            if (this == null) return;
            gameObject.Components.Remove(this);
            MonoBehaviour b = this as MonoBehaviour;
            if (b != null)
            {
                Engine.Behaviours.Remove(b);
                b.Send("OnDestroy");
            }
            MarkDestroyed();
        }
    }

    public class MonoBehaviour : Component
    {
        // Unity calls these messages by name, whatever their access.
        internal void Send(string message)
        {
            MethodInfo m = GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) m.Invoke(this, null);
        }
    }
}
