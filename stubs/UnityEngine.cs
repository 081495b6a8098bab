/*
 * Stand-in for the engine: objects that hold components and children, components that find each
 * other, and a UI text. As in the engine, AddComponent calls the new component's Awake and
 * Destroy calls the object's OnDestroy. Nothing is inactive here, so includeInactive changes
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static void Destroy(Object obj)
        {
            Call(obj, "OnDestroy");
        }

        // Calls the engine message of that name, if the object's class declares one.
        internal static void Call(Object obj, string message)
        {
            obj?.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(obj, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private readonly List<GameObject> children = new List<GameObject>();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        // Hangs this object under parent.
        public void SetParent(GameObject parent)
        {
            parent.children.Add(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // This object's components of type T, then those of everything below it.
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(children.SelectMany(c => c.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
