using System.Collections.Generic;
using UnityEngine;

namespace ObneTro.Lib.Unity.UI.ViewController
{
    /// <summary>
    /// A view controller: shows one of its views at a time; swipes step to the next or previous
    /// view and stop at either end.
    /// </summary>
    public class SwipeViewController : MonoBehaviour
    {
        public int id;
        public List<GameObject> views = new List<GameObject>();

        private int currentView;

        /// <summary>
        /// An index outside the views is ignored.
        /// </summary>
        public void ShowView(int index)
        {
            if (index < 0 || index >= views.Count)
            {
                return;
            }
            currentView = index;
            for (int i = 0; i < views.Count; i++)
            {
                views[i].SetActive(i == index);
            }
        }

        public void ShowNextView()
        {
            ShowView(currentView + 1);
        }

        public void ShowPreviousView()
        {
            ShowView(currentView - 1);
        }
    }
}
