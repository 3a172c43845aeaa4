/*
 * Sizes a tab from its label: Init scales the label's rect width by 1.15 into the LayoutElement's
 * preferred width and stores it, and LateUpdate compares that stored value to the label width to
 * decide whether to measure again next frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Lib.Unity.UI.Tabbar
{
    public class Tab : MonoBehaviour
    {
        public int id;
        public UnityEngine.UI.Text text;
        public GameObject activeUnderline;
        private RectTransform textRect;
        private bool init = false;
        private float currentSize;
        public virtual void Update()
        {
            
        }
        
        void Start()
        {
            if (textRect == null)
            {
                textRect = text.GetComponent<RectTransform>();
            }

            Init();
        }

        private void Init()
        {
            // For example, a 100-unit label gives a preferred width of 115.
            var size = textRect.rect.size.x * 1.15f;
            this.GetComponent<LayoutElement>().preferredWidth = size;
            currentSize = size;
            
            init = true;
        }

        void LateUpdate()
        {
            if (!init)
            {
                Init();
            }

            if (currentSize != textRect.rect.size.x)
            {
                init = false;
            }
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }
    }
}
