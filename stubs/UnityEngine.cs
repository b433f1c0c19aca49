// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): plain objects, components and a frame loop,
// just what the plugin and its host call, so that the plugin runs here. It is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Object does not overload ==, unlike Unity, so a destroyed object does not compare equal to
    /// null here.
    /// </summary>
    public class Object
    {
        public string name;

        // The live components on active objects.
        public static T[] FindObjectsOfType<T>()
        {
            return GameObject.s_live.Where(go => go.activeInHierarchy).SelectMany(go => go.m_components).OfType<T>().ToArray();
        }

        /// <summary>
        /// Removes the object from the live list at once, where Unity waits for the end of the
        /// frame, and sends OnDestroy to each behaviour; components stay attached and can still be
        /// read.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (!GameObject.s_live.Remove(obj)) return;
            foreach (MonoBehaviour behaviour in obj.m_components.OfType<MonoBehaviour>())
            {
                behaviour.SendMessage("OnDestroy");
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            m_components.Add(transform);
            s_live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_components.Add(component);
            if (activeInHierarchy) (component as MonoBehaviour)?.Wake();
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Wakes only this object's own behaviours, not those of its children, and sends no
        /// OnEnable, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Wake();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent { get; private set; }

        // Positions are kept in world space, so the world position always stays.
        public void SetParent(Transform parent, bool worldPositionStays) => this.parent = parent;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        private bool m_awake;

        internal void Wake()
        {
            if (m_awake) return;
            m_awake = true;
            SendMessage("Awake");
        }

        // Calls the engine message (Awake, Update, ...) that the most derived class declares, public or not.
        public void SendMessage(string methodName)
        {
            // Unlike Unity, which sends to every behaviour on the object and by default logs an
            // error when none has the method, this reaches only this component and does nothing
            // when no method is found.
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal static readonly List<Coroutine> s_waiting = new List<Coroutine>();
        private readonly IEnumerator m_routine;
        internal float m_resumeTime;

        internal Coroutine(IEnumerator routine) => m_routine = routine;

        internal void Step()
        {
            if (!m_routine.MoveNext()) return;
            m_resumeTime = Time.time + ((m_routine.Current as WaitForSeconds)?.m_seconds ?? 0f);
            s_waiting.Add(this);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    // Not an engine class: the host's one call for an engine frame.
    public static class Engine
    {
        public static void Frame(float seconds)
        {
            // Each frame runs FixedUpdate once, with deltaTime set to the whole step, unlike
            // Unity's fixed timestep, and sends no Start or LateUpdate.
            Time.time += seconds;
            Time.deltaTime = seconds;
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    behaviour.SendMessage(message);
                }
            }
            foreach (Coroutine coroutine in Coroutine.s_waiting.Where(c => c.m_resumeTime <= Time.time).ToList())
            {
                Coroutine.s_waiting.Remove(coroutine);
                coroutine.Step();
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class Font : Object
    {
    }

    public class Sprite : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum TextAnchor
    {
        LowerRight
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public Color color;
        public string text;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private Action m_calls;
            public void AddListener(Action call) => m_calls += call;
            public void Invoke() => m_calls?.Invoke();
        }
    }
}
