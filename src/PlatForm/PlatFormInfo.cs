using Assets.Plugins.Scripts.Util;
using UnityEngine;

namespace Assets.Plugins.Scripts.PlatForm
{
    public class PlatFormInfo
    {
        /// <summary>
        /// The Java side's image called name as a Texture2D of that size; null when it has none.
        /// </summary>
        public static Texture2D GetJavaTexture2D(string name, int width, int height)
        {
            byte[] bytes = Single<JavaIosBridge>.Instance.CallJava<byte[]>("GetTextureBytes", name);
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            Texture2D texture = new Texture2D(width, height);
            texture.LoadImage(bytes);
            return texture;
        }
    }
}
