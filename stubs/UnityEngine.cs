// Stand-in for the Unity engine (not Unity): only the members that the game scripts and the example call, with a
// player loop that the host runs frame by frame on a fixed clock, as Unity's player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies only the prefab's own components, not its children, and keeps the prefab's name,
        /// where Unity adds "(Clone)".
        /// </summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            var prefab = (GameObject)original;
            var copy = new GameObject(prefab.name);
            foreach (Component component in prefab.components)
            {
                var clone = (Component)component.MemberwiseClone();
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                    behaviour.coroutines = new List<IEnumerator>();
                }
                copy.components.Add(clone);
            }
            // the copy's fields that point at the prefab's own parts point at the copy's
            foreach (Component clone in copy.components)
                foreach (FieldInfo field in clone.GetType().GetFields())
                {
                    object value = field.GetValue(clone);
                    int index = prefab.components.IndexOf(value as Component);
                    if (value == prefab) field.SetValue(clone, copy);
                    else if (index >= 0) field.SetValue(clone, copy.components[index]);
                }
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>
        /// Removes the object at once and calls no OnDisable or OnDestroy, where Unity destroys it
        /// at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var gameObject = (GameObject)obj;
            gameObject.transform.SetParent(null);
            GameObject.scene.Remove(gameObject);
        }
    }

    public class Transform
    {
        internal GameObject gameObject;
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class GameObject : Object
    {
        // the loaded scene's objects: the ones that get frames
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            scene.Add(this);
        }

        /// <summary>
        /// Only sets the flag; Unity also calls OnDisable or OnEnable here.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake and Start wait for the next RunFrames, where Unity calls Awake inside
            // AddComponent on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Includes components of inactive objects, which Unity leaves out unless includeInactive
        /// is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
            => components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        internal List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine(IEnumerator routine)
        {
            // The yielded values are never read, so each yield waits one frame, where Unity
            // resumes after WaitForEndOfFrame in the same frame.
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        public void StopAllCoroutines() => coroutines.Clear();
    }

    public static class PlayerLoop
    {
        // One frame each: Awake and OnEnable once, Start once before the first Update, Update, one step of each coroutine.
        public static void RunFrames(int count = 1)
        {
            for (int frame = 0; frame < count; frame++)
            {
                foreach (MonoBehaviour behaviour in Live().Where(behaviour => !behaviour.awoken))
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                    Call(behaviour, "OnEnable");
                }
                foreach (MonoBehaviour behaviour in Live().Where(behaviour => !behaviour.started))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                foreach (MonoBehaviour behaviour in Live())
                    Call(behaviour, "Update");
                foreach (MonoBehaviour behaviour in Live())
                    foreach (IEnumerator routine in behaviour.coroutines.ToArray())
                        if (!routine.MoveNext()) behaviour.coroutines.Remove(routine);
                Time.time += Time.deltaTime;
            }
        }

        internal static MonoBehaviour[] Live()
            => GameObject.scene.Where(gameObject => gameObject.activeSelf).SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToArray();

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            if (GameObject.scene.Contains(behaviour.gameObject))
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                    ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float deltaTime => 1 / 64f;
        public static float time { get; internal set; }
    }

    public readonly record struct Color(float r, float g, float b, float a = 1)
    {
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color magenta => new Color(1, 0, 1);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Resources
    {
        // the assets the host puts under their names
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // else the text assets: the .json files that the build copies to Assets/Resources beside the program
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path + ".json");
            return assets.GetValueOrDefault(path) ?? (File.Exists(file) ? new TextAsset { text = File.ReadAllText(file) } : null);
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class WaitForEndOfFrame { }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Button : MonoBehaviour { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string ActiveSceneName { get; private set; }

        /// <summary>
        /// Clears the scene at once, where Unity finishes the load in a later frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (MonoBehaviour behaviour in PlayerLoop.Live().Where(behaviour => behaviour.awoken))
                PlayerLoop.Call(behaviour, "OnDisable");
            GameObject.scene.Clear();
            ActiveSceneName = sceneName;
        }
    }
}
