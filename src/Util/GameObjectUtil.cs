using UnityEngine;

namespace Assets.Plugins.Scripts.Util
{
    public class GameObjectUtil
    {
        /// <summary>
        /// Depth-first search of root's descendants by name; null when there is none.
        /// </summary>
        public static GameObject GetChildObjByName(Transform root, string name)
        {
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name == name)
                {
                    return child.gameObject;
                }
                GameObject obj = GetChildObjByName(child, name);
                if (obj != null)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// The component whose type is named type on the descendant called name.
        /// </summary>
        public static Component GetChildComponent(Transform root, string name, string type)
        {
            GameObject obj = GetChildObjByName(root, name);
            return obj == null ? null : obj.GetComponent(type);
        }
    }
}
