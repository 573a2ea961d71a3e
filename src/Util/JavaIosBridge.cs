using Assets.Plugins.Scripts.Comlib;
using UnityEngine;

namespace Assets.Plugins.Scripts.Util
{
    /// <summary>
    /// Calls the Java side's methods on the current activity; off Android there is none.
    /// </summary>
    public class JavaIosBridge : Single<JavaIosBridge>
    {
        public void CallJava(string method, params object[] args)
        {
            AndroidJavaObject activity = GetActivity(method);
            if (activity != null)
            {
                activity.Call(method, args);
            }
        }

        public T CallJava<T>(string method, params object[] args)
        {
            AndroidJavaObject activity = GetActivity(method);
            return activity == null ? default(T) : activity.Call<T>(method, args);
        }

        private AndroidJavaObject GetActivity(string method)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                GLog.Info("no Java side for " + method + " on " + Application.platform);
                return null;
            }
            using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                return player.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }
    }
}
