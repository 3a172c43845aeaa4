/*
 * A tag chip for the search view: Init stores the name, count and id and writes a padded label,
 * and each LateUpdate keeps the layout width equal to the text's rendered width.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ObneTro.Miverel
{
    [System.Serializable]
    public class TagGameObj : MonoBehaviour
    {
        /// <summary>
        /// Class offers interface for Tags searchspace View
        /// </summary>
        public string tagName;

        public int count;
        public int id;
        public Text text;
        public LayoutElement lyElement;
        public bool isActiveTag;

        /// <summary>
        /// isActiveTag is read here, so it must be set before the call; e.g. "art", count 3, active
        /// gives "    art     &lt;color=#94A0A4&gt;3&lt;/color&gt;  X  ". A count of zero or less
        /// omits the count, and an id of -1 is replaced by this component's hash code.
        /// </summary>
        public void Init(string name, int count, int id = -1)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Tag: Name is null or empty");
            }

            this.tagName = name;
            this.count = count;

            string removeMark = "";
            if (isActiveTag)
            {
                removeMark = "X";
            }

            string countText = "";
            if (count > 0)
            {
                countText = "<color=#94A0A4>" + count.ToString() + "</color>  ";
            }

            this.text.text = "    " + name + "     " + countText + removeMark + "  ";

            if (id == -1)
            {
                this.id = this.GetHashCode();
            }
            else
            {
                this.id = id;
            }
        }

        private void LateUpdate()
        {
            if (lyElement.preferredWidth != text.rectTransform.rect.width)
            {
                lyElement.preferredWidth = text.rectTransform.rect.width;
            }

        }
    }
}
