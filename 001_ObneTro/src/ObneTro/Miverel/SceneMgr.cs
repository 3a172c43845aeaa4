using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Log;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ObneTro.Miverel
{
    /// <summary>
    /// Keeps the opened scenes as a stack, each loaded on top of the others. The callback of
    /// OpenScene goes to the SceneController of the loaded scene.
    /// </summary>
    public static class SceneMgr
    {
        private static readonly List<KeyValuePair<string, Action<string>>> scenes = new List<KeyValuePair<string, Action<string>>>();

        /// <summary>
        /// replace: the top scene is closed first. parameter is not used by any scene.
        /// </summary>
        public static void OpenScene(string sceneName, object parameter = null, Action<string> callback = null, bool replace = false)
        {
            // Scenes unloaded by others (e.g. a reset of the engine) are no longer on the stack.
            scenes.RemoveAll(entry => !SceneManager.GetSceneByName(entry.Key).isLoaded);
            if (replace && scenes.Count > 0)
            {
                CloseScene();
            }
            Logging.Log("SceneMgr: Open scene " + sceneName + ".");
            scenes.Add(new KeyValuePair<string, Action<string>>(sceneName, callback));

            UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                if (scene.name != sceneName)
                {
                    return;
                }
                SceneManager.sceneLoaded -= loaded;
                foreach (UnityEngine.GameObject root in scene.GetRootGameObjects())
                {
                    SceneController controller = root.GetComponentInChildren<SceneController>();
                    if (controller != null)
                    {
                        controller.callback = callback;
                        return;
                    }
                }
            };
            SceneManager.sceneLoaded += loaded;
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Closes the top scene; a result goes to the callback it was opened with.
        /// </summary>
        public static void CloseScene(string result = null)
        {
            if (scenes.Count == 0)
            {
                Logging.LogWarning("SceneMgr: No scene to close.");
                return;
            }
            KeyValuePair<string, Action<string>> top = scenes[scenes.Count - 1];
            scenes.RemoveAt(scenes.Count - 1);
            Logging.Log("SceneMgr: Close scene " + top.Key + ".");
            SceneManager.UnloadSceneAsync(top.Key);
            if (result != null)
            {
                top.Value?.Invoke(result);
            }
        }
    }
}
