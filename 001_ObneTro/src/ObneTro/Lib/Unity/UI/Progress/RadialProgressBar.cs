using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Lib.Unity.UI.Progress
{
    /// <summary>
    /// A ring that fills its image by a percentage.
    /// </summary>
    public class RadialProgressBar : MonoBehaviour
    {
        /// <summary>
        /// The filled image; when not set, the Image of the child "LoadingBar".
        /// </summary>
        public Image loadingBar;

        /// <summary>
        /// Percent runs from 0 to 100, e.g. 60 fills the ring to 0.6.
        /// </summary>
        public void SetAmout(float percent)
        {
            if (loadingBar == null)
            {
                loadingBar = transform.Find("LoadingBar").GetComponent<Image>();
            }
            loadingBar.fillAmount = percent / 100f;
        }
    }
}
