// Stand-in for the Unity engine, which can't be had here: a plain replacement with only the members
// that the plugin calls and what the host's part needs to set the game up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Unity objects test as false when missing.
        public static implicit operator bool(Object obj) => !(obj is null);

        // Sends an engine message such as Awake or Start to an object that declares it.
        internal static void SendMessage(object target, string message)
        {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class MonoBehaviour : Component { }

    public class Renderer : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            SendMessage(instance, "Awake");
            return instance;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            SendMessage(component, "Awake");
            SendMessage(component, "Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Its own first, then each child's, depth first; includeInactive changes nothing, as nothing here is inactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>().ToArray();

        private IEnumerable<T> InChildren<T>() => components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.InChildren<T>()));
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    // The stand-in's bundle format is plain text, one asset name a line; each asset is a blank object
    // named after its file.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            using (StreamReader reader = new StreamReader(stream))
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    bundle.assets[line] = null;
                }
            }
            return bundle;
        }

        // The same object each time for a name the bundle holds, null for any other.
        public T LoadAsset<T>(string name) where T : Object, new()
        {
            if (!assets.TryGetValue(name, out Object asset))
            {
                return null;
            }
            if (asset == null)
            {
                assets[name] = asset = new T { name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1) };
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The game's assets by key, registered by the host's part.
        public static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        // An unknown key throws.
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T>((T)assets[key]);
    }

    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result) => this.result = result;

        public T WaitForCompletion() => result;
    }
}
