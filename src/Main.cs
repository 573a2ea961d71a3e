using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.Util;
using UnityEngine;

/// <summary>
/// The script that Unity starts in the start scene: the loading screen, then the hot update, then
/// the game.
/// </summary>
public class Main : MonoBehaviour
{
    //客户端IP
    public static string clientIp = string.Empty;
    //服务器分配的渠道号、渠道名称、来源代理号、代理名称，检查更新后才有
    public static int REAL_PFNUM;
    public static string REAL_PFNAME = string.Empty;
    public static int REAL_AGENTID;
    public static string REAL_AGENTNAME = string.Empty;
    //upf域名压力分配
    public static int UPF_NUM;
    public static GameObject uiRoot;

    /// <summary>
    /// The agent name that the server assigned, else the build config's.
    /// </summary>
    public static string GetAgentName()
    {
        return string.IsNullOrEmpty(REAL_AGENTNAME) ? SystemConfig.GetSysCfg("agentName") : REAL_AGENTNAME;
    }

    /// <summary>
    /// The platform name that the server assigned, else the build config's.
    /// </summary>
    public static string GetPfName()
    {
        return string.IsNullOrEmpty(REAL_PFNAME) ? SystemConfig.GetSysCfg("pfName") : REAL_PFNAME;
    }

    void Start()
    {
        uiRoot = GameObject.Find("UIRoot");
        // MainDriver is made here, on the main thread; the update starts on its first frame.
        Single<MainDriver>.Instance.Invoke(() =>
        {
            UpdateManager.Instance.CheckUpdate(EnterGame);
        });
        ApkLoading.Instance.Show();
        ApkLoading.Instance.SetClientVersion();
    }

    void EnterGame()
    {
        ApkLoading.Instance.ShowProgress("进入游戏", 1, () =>
        {
            GLog.Info("--->进入游戏");
        });
    }
}
