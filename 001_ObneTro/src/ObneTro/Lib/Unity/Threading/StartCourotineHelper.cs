using UnityEngine;

namespace ObneTro.Lib.Unity.Threading
{
    /// <summary>
    /// This helper class is used to call courotines if you dont have access to an monobehavior object.
    /// The life circle of this class will be managed by the unity engine it self.
    /// </summary>
    public class StartCourotineHelper : MonoBehaviour
    {
        /// <summary>
        /// Cached after the first lookup so later calls skip the search.
        /// </summary>
        private static StartCourotineHelper instance;

        /// <summary>
        /// MonoBehaviours are created through AddComponent, never with new.
        /// </summary>
        protected StartCourotineHelper() { }

        /// <summary>
        /// Invoke web requests
        /// </summary>
        public static StartCourotineHelper Instance
        {
            get
            {
                try
                {
                    // The lookup goes by the object name "StartCourotineHelper". GameObject.Find
                    // sees only active objects, so an inactive or renamed object leads to a new
                    // one being created.
                    if (instance == null)
                    {
                        //Search another instance
                        GameObject obj = GameObject.Find("StartCourotineHelper");
                        if (obj != null)
                        {
                            //Try to get the compoenent
                            StartCourotineHelper c = obj.GetComponent<StartCourotineHelper>();
                            if (c != null)
                            {
                                //Set instance value
                                instance = c;
                            }
                            else
                            {
                                //Add instance component
                                instance = obj.AddComponent<StartCourotineHelper>();
                            }
                        }
                        else
                        {
                            //Create new gameObject with an StartCourotineHelper component.
                            instance = new GameObject("StartCourotineHelper").AddComponent<StartCourotineHelper>();
                        }
                    }

                    return instance;
                }
                catch (System.Exception e)
                {
                    Debug.LogError("StartCourotineHelper failed.");
                    Debug.LogException(e);
                    // Callers get null on failure and must check for it.
                    return null;
                }
            }
        }
    }
}
