using UnityEngine;

namespace ObneTro.Lib.Unity.Pattern {
    /// <summary>
    /// Base of components that exist once. Instance finds the live one or creates it on first use;
    /// once that one is destroyed, Instance is null until another one lives.
    /// </summary>
    public class MonoBehaviorSingleton<T> : MonoBehaviour where T : MonoBehaviour {
        private static T instance;
        private static bool destroyed;

        public static T Instance {
            get {
                if (instance == null) {
                    instance = FindObjectOfType<T>();
                    if (instance != null) {
                        destroyed = false;
                    } else if (!destroyed) {
                        GameObject obj = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(obj);
                        instance = obj.AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Subclasses with their own OnDestroy override this one and call it.
        /// </summary>
        protected virtual void OnDestroy() {
            if (instance == this) {
                destroyed = true;
            }
        }
    }
}
