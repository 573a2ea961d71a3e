using System.Threading;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.Util;

namespace Assets.Plugins.Scripts.SendLose
{
    /// <summary>
    /// Reports the steps of the start-up to the statistics address of the build config.
    /// </summary>
    public class GameSendLose
    {
        /// <summary>
        /// Posts the step code with the client's ids off the main thread; a failure is only logged.
        /// </summary>
        public static void SendLose(string step)
        {
            string url = SystemConfig.GetSysCfg("StatUrl");
            string param = string.Format("step={0}&pfId={1}&agentId={2}&appVersion={3}&resVersion={4}&clientIp={5}",
                step, Main.REAL_PFNUM, Main.REAL_AGENTID, SystemConfig.AppVersion, SystemConfig.ResVersion, Main.clientIp);
            // a thread of its own: a blocking post on the thread pool can starve the pool that
            // the web requests themselves run on
            new Thread(() =>
            {
                if (!WebHttp.HttpPost(url, param, false))
                {
                    GLog.Warning("SendLose " + step + " failed");
                }
            }) { IsBackground = true }.Start();
        }
    }
}
