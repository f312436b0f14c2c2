using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// The shape the scene's managers share: Instance finds the scene object, and IsNull is true
    /// once it is gone.
    /// </summary>
    public abstract class SceneSingleton<T> : MonoBehaviour where T : SceneSingleton<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }

        public static bool IsNull
        {
            get { return instance == null; }
        }
    }
}
