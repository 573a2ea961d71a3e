using UnityEngine;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// The game's log, written through Unity's Debug.
    /// </summary>
    public class GLog
    {
        public static void Info(object msg)
        {
            Debug.Log(msg);
        }

        public static void Warning(object msg)
        {
            Debug.LogWarning(msg);
        }

        public static void Error(object msg)
        {
            Debug.LogError(msg);
        }
    }
}
