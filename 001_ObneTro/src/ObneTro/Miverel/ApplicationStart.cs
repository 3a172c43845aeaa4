using MiverelApplication.Utility;
using UnityEngine;

namespace ObneTro.Miverel
{
    /// <summary>
    /// The component of the first scene: makes sure the application state lives, then runs the
    /// ApplicationLoader each frame.
    /// </summary>
    public class ApplicationStart : MonoBehaviour
    {
        private ApplicationLoader loader;

        private void Start()
        {
            // Instance creates it on first use; after a destroyed one it has to be made again.
            if (ApplicationUtility.Instance == null)
            {
                GameObject obj = new GameObject(typeof(ApplicationUtility).Name);
                DontDestroyOnLoad(obj);
                obj.AddComponent<ApplicationUtility>();
            }
            loader = new ApplicationLoader(null);
        }

        private void Update()
        {
            loader.Handle();
        }
    }
}
