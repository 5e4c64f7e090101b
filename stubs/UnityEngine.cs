// Stand-in for the Unity engine: plain types with the members the game's scripts and its host call.
// No rendering, sound output or physics solver; the host (example/) runs the frames and moves the bodies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        public static void DontDestroyOnLoad(Object o) { ((o as Component)?.gameObject ?? (GameObject)o).dontDestroy = true; }
        public static Object[] FindObjectsOfType(Type type) { return GameObject.all.SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray(); }
        /// <summary>
        /// Unity destroys at the end of the frame and accepts components. This stub removes the
        /// object at once, sends OnDestroy, destroys its children and throws on anything that is
        /// not a GameObject.
        /// </summary>
        public static void Destroy(Object o)
        {
            GameObject g = (GameObject)o;
            if (!GameObject.all.Remove(g)) return;
            g.SendMessage("OnDestroy");
            foreach (Transform child in g.transform.children.ToArray()) Destroy(child.gameObject);
        }
    }

    public sealed class GameObject : Object
    {
        public static List<GameObject> all = new List<GameObject>();
        public List<Component> components = new List<Component>();
        public bool activeSelf = true, dontDestroy;
        public Transform transform;
        public GameObject gameObject { get { return this; } }
        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); all.Add(this); }
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Matches names only, while Unity also accepts a path such as A/B.
        /// </summary>
        public static GameObject Find(string name) { return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
        public T AddComponent<T>() where T : Component, new() { T c = new T { gameObject = this }; components.Add(c); return c; }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        /// <summary>
        /// Only sets the flag; Unity also sends OnEnable and OnDisable.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }
        /// <summary>
        /// A message with no receiver is silently dropped here, while Unity's default logs an
        /// error.
        /// </summary>
        public void SendMessage(string method, object value = null) { foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) b.Message(method, value); }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
    }

    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        public bool started;
        public void Message(string method, object value = null)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
        }
    }

    public class Transform : Component
    {
        private Vector3 m_local;
        private Transform m_parent;
        public List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation;
        /// <summary>
        /// Parents add only their position here; Unity also applies parent rotation and scale.
        /// </summary>
        public Vector3 position { get { return m_parent == null ? m_local : m_parent.position + m_local; } set { m_local = m_parent == null ? value : value - m_parent.position; } }
        public Transform parent { get { return m_parent; } set { Vector3 p = position; m_parent?.children.Remove(this); m_parent = value; value?.children.Add(this); position = p; } }
        public Transform Find(string name) { return children.FirstOrDefault(c => c.name == name); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 one { get { return new Vector2(1, 1); } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
    }

    public struct Quaternion { public static Quaternion identity { get { return new Quaternion(); } } }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Clamp01(float f) { return Math.Clamp(f, 0, 1); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float PingPong(float t, float length) { t %= 2 * length; return t > length ? 2 * length - t : t; }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    }

    public static class Time { public static float timeScale = 1, time, deltaTime, smoothDeltaTime; }

    public static class Screen { public static int width, height; }

    public static class Input
    {
        public static string buttonDown;
        public static bool GetButtonDown(string button) { return button == buttonDown; }
    }

    public static class PlayerPrefs
    {
        private static readonly string s_file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, string> s_values;
        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, string>();
                foreach (string line in File.Exists(s_file) ? File.ReadAllLines(s_file) : new string[0])
                    if (line.Contains('=')) s_values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                return s_values;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        private static void Save() { File.WriteAllLines(s_file, Values.Select(p => p.Key + "=" + p.Value)); }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float nearClipPlane = 0.3f, orthographicSize = 5;
        /// <summary>
        /// Returns the first camera found, with no MainCamera tag check as Unity makes.
        /// </summary>
        public static Camera main { get { return (Camera)Object.FindObjectsOfType(typeof(Camera)).FirstOrDefault(); } }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float halfWidth = orthographicSize * Screen.width / Screen.height;
            return new Vector3(transform.position.x + (2 * p.x / Screen.width - 1) * halfWidth, transform.position.y + (2 * p.y / Screen.height - 1) * orthographicSize, transform.position.z + p.z);
        }
    }

    public class TextMesh : Component { public string text = string.Empty; }
    public class Renderer : Component { public bool enabled = true; public int sortingOrder; }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class Texture2D : Object { public int width, height; }
    public class TextAsset : Object { public string text; }
    public class AudioClip : Object { }
    /// <summary>
    /// Play does nothing here, while Unity plays the clip.
    /// </summary>
    public class AudioSource : Behaviour { public AudioClip clip; public bool loop; public void Play() { } }

    public class Sprite : Object
    {
        /// <summary>
        /// The rect and pivot are ignored and no texture is kept, unlike Unity.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture.name }; }
    }

    public static class Resources
    {
        private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(Root, path) + (typeof(T) == typeof(TextAsset) ? ".txt" : typeof(T) == typeof(Texture2D) ? ".png" : ".wav");
            if (!File.Exists(file)) return null;
            string name = Path.GetFileName(path);
            if (typeof(T) == typeof(TextAsset)) return new TextAsset { name = name, text = File.ReadAllText(file) } as T;
            if (typeof(T) == typeof(AudioClip)) return new AudioClip { name = name } as T;
            byte[] png = File.ReadAllBytes(file);
            return new Texture2D { name = name, width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23] } as T;
        }
        public static T[] LoadAll<T>(string folder) where T : Object
        {
            string dir = Path.Combine(Root, folder);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.png").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<Texture2D>(folder + "/" + Path.GetFileNameWithoutExtension(f)))
                .Select(t => (T)(Object)Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f))).ToArray();
        }
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        private bool m_kinematic;
        public Vector2 velocity;
        public bool isKinematic { get { return m_kinematic; } set { m_kinematic = value; if (value) velocity = new Vector2(0, 0); } }
        /// <summary>
        /// Has no mass: Force adds force times deltaTime, as Unity would for mass 1 over its fixed
        /// step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity += mode == ForceMode2D.Impulse ? force : force * Time.deltaTime; }
    }

    public class Collider2D : Behaviour { public bool isTrigger; }
    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
    public class Collision2D { public Collider2D collider; }
    /// <summary>
    /// Starts at zero here, while Unity's default is (0, -9.81).
    /// </summary>
    public static class Physics2D { public static Vector2 gravity; }

    public static class Social
    {
        public class LocalUser { public bool authenticated; }
        public static LocalUser localUser = new LocalUser();
        public static Dictionary<string, long> scores = new Dictionary<string, long>();
        /// <summary>
        /// Keeps the best score per board and reports success at once; Unity needs a platform
        /// social service.
        /// </summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            scores[board] = Math.Max(score, scores.GetValueOrDefault(board));
            callback?.Invoke(true);
        }
    }

    /// <summary>
    /// Counts calls and vibrates nothing, unlike Unity.
    /// </summary>
    public static class Handheld { public static int vibrations; public static void Vibrate() { vibrations++; } }

    public static class Application
    {
        public static string loadedLevelName, levelToLoad;
        public static void LoadLevel(string name) { levelToLoad = name; }
    }
}
