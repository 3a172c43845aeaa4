// Stand-in for Unity's SceneManagement (scenes are built by the host in sceneLoaded handlers): not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Scenes here are bare handles kept in a static list. LoadScene runs every sceneLoaded handler
    /// before it returns, unlike Unity, which completes a load in the next frame. UnloadSceneAsync
    /// destroys the scene's root objects before it returns.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        readonly string sceneName;
        internal Scene(int handle, string name) { this.handle = handle; sceneName = name; }

        public string name => sceneName ?? "";
        public bool isLoaded => SceneManager.loaded.Contains(this);
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Engine.objects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneField == self).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
        public override string ToString() => name;
    }

    /// <summary>Loads are synchronous: the host builds a scene's objects in its sceneLoaded handlers, and
    /// every object made while they run belongs to that scene. Prefabs are never destroyed with a scene.</summary>
    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        internal static readonly Scene DontDestroyOnLoadScene = new Scene(-1, "DontDestroyOnLoad");
        static readonly Stack<Scene> loading = new Stack<Scene>();
        static Scene active;
        static int lastHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static Scene SceneForNewObjects => loading.Count > 0 ? loading.Peek() : active;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => loaded[index];
        public static Scene GetSceneByName(string name) => loaded.LastOrDefault(s => s.name == name);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in Roots(s => s != DontDestroyOnLoadScene)) Engine.DestroyNow(g, true);
                foreach (var s in loaded.ToArray()) { loaded.Remove(s); Raise(sceneUnloaded, s); }
            }
            var scene = new Scene(++lastHandle, sceneName);
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || !active.IsValid()) active = scene;
            loading.Push(scene);
            try
            {
                foreach (var d in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
                    try { ((UnityAction<Scene, LoadSceneMode>)d)(scene, mode); }
                    catch (Exception e) { Debug.LogException(e); }
            }
            finally { loading.Pop(); }
        }

        /// <summary>Destroys the objects of the (last loaded) scene of that name at once; null when none is loaded.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unlike Unity, which will not unload the last loaded scene, this one is unloaded too,
            // which leaves active invalid.
            if (!scene.isLoaded) return null;
            foreach (var g in Roots(s => s == scene)) Engine.DestroyNow(g, true);
            loaded.Remove(scene);
            if (active == scene) active = loaded.FirstOrDefault();
            Raise(sceneUnloaded, scene);
            return new AsyncOperation();
        }

        static GameObject[] Roots(Func<Scene, bool> which) =>
            Engine.objects.Where(g => !g.destroyed && g.transform.parent == null && !g.prefabField && which(g.sceneField)).ToArray();

        static void Raise(UnityAction<Scene> e, Scene s)
        {
            try { e?.Invoke(s); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void Clear()
        {
            loaded.Clear();
            loading.Clear();
            active = default;
        }
    }
}
