using System.Collections.Generic;
using UnityEngine;
using ObneTro.Lib.Unity.Log;

namespace ObneTro.Lib.Unity.UI.ViewController
{
    /// <summary>
    /// Keeps the view controllers by id and shows one of them at a time.
    /// </summary>
    public class ViewControllerManager : MonoBehaviour
    {
        public List<SwipeViewController> viewControllers = new List<SwipeViewController>();

        /// <summary>
        /// The controller shown last; null until one is shown.
        /// </summary>
        public SwipeViewController CurrentViewController { get; private set; }

        public SwipeViewController GetViewController(int id)
        {
            return viewControllers.Find(controller => controller.id == id);
        }

        /// <summary>
        /// Shows the controller with this id at the given view and hides all others. An unknown id
        /// changes nothing.
        /// </summary>
        public void ShowViewController(int id, int view)
        {
            SwipeViewController shown = GetViewController(id);
            if (shown == null)
            {
                Logging.LogWarning("ViewControllerManager: No view controller with id " + id + ".");
                return;
            }
            foreach (SwipeViewController controller in viewControllers)
            {
                controller.gameObject.SetActive(controller == shown);
            }
            shown.ShowView(view);
            CurrentViewController = shown;
        }
    }
}
