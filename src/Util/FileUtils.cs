using System.IO;

namespace Assets.Plugins.Scripts.Util
{
    public class FileUtils
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The file's size in KB; 0 when it is absent.
        /// </summary>
        public static float GetFileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length / 1024f : 0;
        }

        /// <summary>
        /// With no pattern the folder itself is deleted; else the files in it that match.
        /// </summary>
        public static void Delete(string path, string pattern, bool recursive)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            if (pattern == null)
            {
                Directory.Delete(path, recursive);
                return;
            }
            foreach (string file in Directory.GetFiles(path, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// What follows the last separator.
        /// </summary>
        public static string GetFileName(string path, char separator)
        {
            return path.Substring(path.LastIndexOf(separator) + 1);
        }
    }
}
