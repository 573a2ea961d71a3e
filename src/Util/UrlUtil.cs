using System;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DownUpdate;
using LitJson;
using UnityEngine;

namespace Assets.Plugins.Scripts.Util
{
    public class UrlUtil
    {
        /// <summary>
        /// The update-check address of the build config, with the client's versions, platform and ids.
        /// </summary>
        public static string GetUpdateUrl()
        {
            return string.Format("{0}?appType={1}&appVersion={2}&resVersion={3}&platform={4}&pfId={5}&pfName={6}&agentId={7}&agentName={8}",
                SystemConfig.GetSysCfg("UpdateUrl"), SystemConfig.GetSysCfg("AppType"), SystemConfig.AppVersion,
                SystemConfig.ResVersion, Application.platform, Main.REAL_PFNUM, Uri.EscapeDataString(Main.GetPfName()),
                Main.REAL_AGENTID, Uri.EscapeDataString(Main.GetAgentName()));
        }

        /// <summary>
        /// WebHttp.AsynHttpGet, with both callbacks run on the main thread.
        /// </summary>
        public static void AsynGet(string url, Action<JsonData> fun, Action errFun)
        {
            WebHttp.AsynHttpGet(url, (JsonData json) =>
            {
                Single<MainDriver>.Instance.Invoke(() => fun(json));
            }, () =>
            {
                Single<MainDriver>.Instance.Invoke(errFun);
            });
        }
    }
}
