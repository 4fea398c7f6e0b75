// Stand-in for the Unity engine, which cannot run here: only the members that the game's scripts and its
// host call. There is no physics, no drawing and no sound output. PlayerLoop.Frame runs one frame as
// Unity's player loop does, Application.LoadLevel hands the building of a level's scene to the host, and
// Resources reads the files under Resources/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool m_bDestroyed;

        // A destroyed object compares equal to null, as in Unity
        public static bool operator ==(Object a, Object b)
        {
            bool bNullA = a is null || a.m_bDestroyed, bNullB = b is null || b.m_bDestroyed;
            return bNullA || bNullB ? bNullA && bNullB : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return base.Equals(other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Clones the object with its children and components, and points the references inside the copy
        /// at the copy.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original as GameObject ?? ((Component)original).gameObject, null, map);
            foreach (Component component in map.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return map[original];
        }

        private static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name);
            copy.m_bActive = original.m_bActive;
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.m_arrComponents.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.m_bAwoken = behaviour.m_bStarted = false;
                }
                copy.m_arrComponents.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in original.transform.m_arrChildren)
            {
                Clone(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Unlike Unity, which destroys at the end of the frame and also takes components, this
            // destroys at once and accepts only a GameObject.
            GameObject gameObject = (GameObject)obj;
            foreach (Transform child in gameObject.transform.m_arrChildren)
            {
                Destroy(child.gameObject);
            }
            foreach (Component component in gameObject.m_arrComponents)
            {
                if (component is MonoBehaviour behaviour && behaviour.m_bAwoken)
                {
                    PlayerLoop.Call(behaviour, "OnDestroy");
                }
                component.m_bDestroyed = true;
            }
            gameObject.m_bDestroyed = true;
            GameObject.s_arrScene.Remove(gameObject);
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return GameObject.s_arrScene.Where(o => o.activeInHierarchy).SelectMany(o => o.m_arrComponents).Where(type.IsInstanceOfType).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> s_arrScene = new List<GameObject>();
        internal List<Component> m_arrComponents = new List<Component>();
        internal bool m_bActive = true;

        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            s_arrScene.Add(this);
        }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_bActive; } }

        internal bool activeInHierarchy { get { return m_bActive && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// Only a flag here: Unity would also call OnEnable or OnDisable, and Awake on first
        /// activation.
        /// </summary>
        public void SetActive(bool value) { m_bActive = value; }

        public static GameObject Find(string name)
        {
            return s_arrScene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public T GetComponent<T>() { return m_arrComponents.OfType<T>().FirstOrDefault(); }

        public T[] GetComponents<T>() { return m_arrComponents.OfType<T>().ToArray(); }

        public T AddComponent<T>() where T : Component, new()
        {
            // Unlike Unity, where Awake runs inside AddComponent on an active object, the new
            // behaviour waits for the next PlayerLoop.Frame.
            T component = new T();
            component.gameObject = this;
            m_arrComponents.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation;
        internal List<Transform> m_arrChildren = new List<Transform>();
        private Transform m_parent;

        public Vector3 position
        {
            // Adds offsets only and ignores the parents' scale and rotation, which Unity applies.
            get { return m_parent is null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent is null ? value : value - m_parent.position; }
        }

        // Keeps the world position, as Unity does
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 world = position;
                m_parent?.m_arrChildren.Remove(this);
                m_parent = value;
                m_parent?.m_arrChildren.Add(this);
                position = world;
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_bAwoken, m_bStarted;
    }

    // Runs one frame as Unity's player loop does: Awake, then Start once before the first Update, then
    // Update, for the enabled behaviours of active objects
    public static class PlayerLoop
    {
        public static void Frame()
        {
            List<MonoBehaviour> behaviours = GameObject.s_arrScene.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.m_arrComponents.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            // Awake goes only to enabled behaviours here, whereas Unity also calls it for a
            // disabled script on an active object.
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.m_bAwoken).ToList())
            {
                behaviour.m_bAwoken = true;
                Call(behaviour, "Awake");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.m_bStarted).ToList())
            {
                behaviour.m_bStarted = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.m_bDestroyed))
            {
                Call(behaviour, "Update");
            }
            // Time.time moves by a fixed 1/60 second times timeScale, while Unity measures real
            // frame time.
            Time.time += Time.smoothDeltaTime;
        }

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Application
    {
        public static string loadedLevelName;

        // The host builds the named level's scene, as Unity would load it
        public static Action<string> LevelBuilder;

        public static void LoadLevel(string name)
        {
            foreach (GameObject gameObject in GameObject.s_arrScene.Where(o => o.transform.parent is null).ToList())
            {
                Object.Destroy(gameObject);
            }
            loadedLevelName = name;
            LevelBuilder(name);
        }
    }

    public static class Resources
    {
        private static string s_sRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object, new()
        {
            return LoadAll<T>(Path.GetDirectoryName(path)).FirstOrDefault(asset => asset.name == Path.GetFileName(path));
        }

        public static T[] LoadAll<T>(string path) where T : Object, new()
        {
            return Directory.GetFiles(Path.Combine(s_sRoot, path)).Select(file =>
            {
                T asset = new T();
                asset.name = Path.GetFileNameWithoutExtension(file);
                if (asset is TextAsset textAsset)
                {
                    textAsset.text = File.ReadAllText(file);
                }
                return asset;
            }).ToArray();
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    // Nothing is heard: the names of the clips played are kept, for the host to tell
    public static class AudioSource
    {
        public static List<string> Played = new List<string>();

        public static void Play(AudioClip clip, bool loop) { Played.Add(loop ? clip.name + " (loop)" : clip.name); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }

    public class Camera : Behaviour
    {
        public Color backgroundColor;

        /// <summary>
        /// Takes the first camera on an active object, without the MainCamera tag or enabled check
        /// that Unity applies.
        /// </summary>
        public static Camera main { get { return (Camera)FindObjectsOfType(typeof(Camera)).FirstOrDefault(); } }

        // An orthographic camera at the origin that shows 5 units above and below the centre
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float fUnit = 10f / Screen.height;
            return new Vector3((position.x - Screen.width / 2f) * fUnit, (position.y - Screen.height / 2f) * fUnit, position.z);
        }
    }

    public static class Screen
    {
        public static int width = 640;
        public static int height = 1136;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float time;

        // Frames of a 60th of a second, scaled as Unity scales them
        public static float smoothDeltaTime { get { return timeScale / 60f; } }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static int Range(int min, int max) { return s_random.Next(min, max); }
    }

    // Kept in memory for the run
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return s_values.TryGetValue(key, out object value) ? (int)value : defaultValue; }

        public static void SetInt(string key, int value) { s_values[key] = value; }

        public static string GetString(string key, string defaultValue = "") { return s_values.TryGetValue(key, out object value) ? (string)value : defaultValue; }

        public static void SetString(string key, string value) { s_values[key] = value; }

        public static void DeleteAll() { s_values.Clear(); }
    }

    // The sign-in service is not rebuilt: the player is never signed in
    public static class Social
    {
        public static LocalUser localUser = new LocalUser();

        /// <summary>
        /// Does nothing and never calls the callback, while Unity reports the outcome through it.
        /// </summary>
        public static void ReportScore(long score, string board, Action<bool> callback) { }
    }

    public class LocalUser
    {
        public bool authenticated;
    }

    // There is no device to vibrate
    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f) { return (float)Math.Sin(f); }

        public static float Cos(float f) { return (float)Math.Cos(f); }

        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }

        public static float Abs(float f) { return Math.Abs(f); }

        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }

        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static float PingPong(float t, float length) { return length - Abs(t - (float)Math.Floor(t / (2f * length)) * 2f * length - length); }
    }
}
