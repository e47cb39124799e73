// Stand-in for the Unity engine under the game: plain objects, components, vectors and events, with
// every object made kept in one list, as the engine keeps its loaded objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> s_loaded = new();

        public string name;

        public Object() => s_loaded.Add(this);

        /// <summary>
        /// Returns every object made and not destroyed, inactive ones included; Unity's
        /// FindObjectsOfType leaves out inactive objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => s_loaded.OfType<T>().ToArray();

        /// <summary>
        /// Removes the object at once, unlike Unity, which destroys it only after the current
        /// frame's update.
        /// </summary>
        public static void Destroy(Object obj) => s_loaded.Remove(obj);

        /// <summary>
        /// Gives only the name, unlike Unity, whose objects print their name followed by their type
        /// name in parentheses.
        /// </summary>
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        public bool activeSelf = true;

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Component : Object
    {
        public GameObject gameObject = new();
        public Transform transform = new();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => MathF.Pow(f, p);

        public static float Ceil(float f) => MathF.Ceiling(f);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color cyan => new(0f, 1f, 1f);
        public static Color gray => new(.5f, .5f, .5f);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> _calls = new();

        public void RemoveAllListeners() => _calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => _calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in _calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { }
}
