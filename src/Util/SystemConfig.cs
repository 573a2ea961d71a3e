using System.IO;
using LitJson;
using UnityEngine;

namespace Assets.Plugins.Scripts.Util
{
    /// <summary>
    /// The build's config (Resources/SysCfg) and the writable ext config, a file under
    /// persistentDataPath that keeps what the update server and the updates set.
    /// </summary>
    public class SystemConfig
    {
        public static string gmUrl = string.Empty;
        public static string resStaticAddr = string.Empty;
        private static JsonData _sysCfg;
        private static JsonData _extCfg;

        public static string AppVersion
        {
            get { return GetSysCfg("AppVersion"); }
        }

        /// <summary>
        /// The version of the last resource update, else the build's.
        /// </summary>
        public static string ResVersion
        {
            get
            {
                string ver = JsonUtil.GetJsonString(ExtCfg, "resVersion", JsonUtil.jsonOption);
                return ver != string.Empty ? ver : GetSysCfg("ResVersion");
            }
        }

        public static bool IsDebug
        {
            get { return GetSysCfg("Debug") == "1"; }
        }

        /// <summary>
        /// Where packages are downloaded to.
        /// </summary>
        public static string DownPath
        {
            get { return Application.persistentDataPath + "/Download"; }
        }

        /// <summary>
        /// Where updated resources are unzipped to.
        /// </summary>
        public static string OutsideResPath
        {
            get { return Application.persistentDataPath + "/Res"; }
        }

        private static string ExtCfgFile
        {
            get { return Application.persistentDataPath + "/ExtCfg.json"; }
        }

        private static JsonData ExtCfg
        {
            get
            {
                if (_extCfg == null)
                {
                    _extCfg = File.Exists(ExtCfgFile) ? JsonMapper.ToObject(File.ReadAllText(ExtCfgFile)) : new JsonData();
                }
                return _extCfg;
            }
        }

        /// <summary>
        /// A key of the build's config; "" when it is missing. Read once, on the main thread, so
        /// that the download thread may ask too.
        /// </summary>
        public static string GetSysCfg(string key)
        {
            if (_sysCfg == null)
            {
                _sysCfg = JsonMapper.ToObject((Resources.Load("SysCfg") as TextAsset).text);
            }
            return JsonUtil.GetJsonString(_sysCfg, key, JsonUtil.jsonOption);
        }

        /// <summary>
        /// Sets the res version; SaveExtCfg() writes it.
        /// </summary>
        public static void SaveResVersion(string ver)
        {
            ExtCfg["resVersion"] = ver;
        }

        public static void SaveExtCfg(string key, string value)
        {
            ExtCfg[key] = value;
            SaveExtCfg();
        }

        public static void SaveExtCfg()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(ExtCfgFile, ExtCfg.ToJson());
        }
    }
}
