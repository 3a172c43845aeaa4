using System;
using UnityEngine;

namespace ObneTro.Miverel
{
    /// <summary>
    /// The controller of a scene opened by SceneMgr. callback is what the opener handed in.
    /// </summary>
    public class SceneController : MonoBehaviour
    {
        public Action<string> callback;

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Closes this controller's scene, the top one.
        /// </summary>
        public virtual void Close()
        {
            SceneMgr.CloseScene();
        }
    }
}
