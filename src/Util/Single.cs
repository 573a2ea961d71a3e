using UnityEngine;

namespace Assets.Plugins.Scripts.Util
{
    /// <summary>
    /// MonoBehaviour singleton: the first use of Instance makes a GameObject named after T with the
    /// component, kept across scene loads. Create it on the main thread.
    /// </summary>
    public class Single<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject obj = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(obj);
                    _instance = obj.AddComponent<T>();
                }
                return _instance;
            }
        }
    }
}
