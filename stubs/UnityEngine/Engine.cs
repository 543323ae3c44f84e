// Stand-in for the Unity engine (UnityEngine, TMPro, UnsafeUtility): only the members that the
// scripts in src/ and the start call. Nothing is rendered; renderers, sprites and materials only
// hold their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Clones the object with its components, each renderer with its own copy of the material.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject go = new GameObject(original.name + "(Clone)");
            go.components.Clear();
            foreach (Component component in original.components)
                go.components.Add(component.CloneFor(go));
            go.transform = go.GetComponent<Transform>();
            go.transform.position = position;
            return go;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            // A RectTransform takes the place of the Transform, as in Unity.
            if (component is Transform newTransform && transform != null)
            {
                components.Remove(transform);
                newTransform.position = transform.position;
                transform = newTransform;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => PlayerLoop.objects.FirstOrDefault(go => go.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal virtual Component CloneFor(GameObject go)
        {
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = go;
            return clone;
        }
    }

    public class MonoBehaviour : Component
    {
        // Unity's runtime has code page 1252; .NET needs the provider for it.
        static MonoBehaviour() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public abstract class Collider2D : Component
    {
        public abstract bool OverlapPoint(Vector2 point);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        /// <summary>
        /// The box is centred on the transform's position and scaled by its localScale.
        /// </summary>
        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 centre = transform.position;
            Vector3 scale = transform.localScale;
            return Math.Abs(point.x - centre.x) <= Math.Abs(size.x * scale.x) / 2f
                && Math.Abs(point.y - centre.y) <= Math.Abs(size.y * scale.y) / 2f;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();

        internal override Component CloneFor(GameObject go)
        {
            Renderer clone = (Renderer)base.CloneFor(go);
            clone.material = new Material { color = material.color };
            return clone;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    /// <summary>
    /// A blank sprite of one world unit square.
    /// </summary>
    public class Sprite : Object
    {
        public Bounds bounds = new Bounds { size = new Vector3(1f, 1f, 0f) };
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public class Material : Object
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class Camera : Component
    {
        public float orthographicSize = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => PlayerLoop.objects.Select(go => go.GetComponent<Camera>()).FirstOrDefault(camera => camera != null);
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1200;
    }

    public static class Application
    {
        internal static bool bQuitRequested;

        /// <summary>
        /// The "_Data" folder of the program, beside the program itself.
        /// </summary>
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory,
            (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Game") + "_Data");

        public static void Quit() => bQuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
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
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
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
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void MemCpy(void* destination, void* source, long size) => Buffer.MemoryCopy(source, destination, size, size);

        public static void MemSet(void* destination, byte value, long size) => new Span<byte>(destination, (int)size).Fill(value);
    }
}

// Namespaces the scripts import without using anything from them.
namespace UnityEngine.SceneManagement { class Imported { } }
namespace UnityEngine.Windows { class Imported { } }
namespace UnityEngine.UI { class Imported { } }
namespace UnityEngine.UIElements { class Imported { } }
namespace UnityEngine.TextCore.Text { class Imported { } }
namespace Unity.Burst.Intrinsics { class Imported { } }
