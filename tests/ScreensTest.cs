/*
 * Drives the loading screen, the alert and LoadingView directly, finding widgets in the UIRoot
 * tree and reading drawn text from the console. ApkLoading eases its bar toward a target as frames
 * run and calls its end callback once. SystemAlert picks a one-button or two-button layout from
 * the handlers it is given and hides after a click. LoadingView stops drawing once it has reached
 * 100.
 */
using Assets.Plugins.Scripts.LoadingView;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreensTest : Scene
{
    static string TextOf(string name)
    {
        return Child(name).GetComponent<Text>().text;
    }

    [Fact]
    public void ApkLoadingEasesToItsTargetThenHidesAndCallsBackOnce()
    {
        int ended = 0, again = 0;
        // The percentage label reaches 50% only as frames run, and the slider then matches 0.5 to
        // two decimals.
        ApkLoading.Instance.ShowProgress("加载配置", 0.5f, () => ended++);
        Assert.True(Child("ProBar").activeInHierarchy);
        Assert.Equal("加载配置", TextOf("Txt_ProcessInfo"));
        Assert.True(RunUntil(() => TextOf("Txt_ProcessNum") == "50%"));
        Assert.Equal(0.5f, Child("ProBar").GetComponent<Slider>().value, 2);

        // Raising the target to 1 lets the bar finish, so the end callback fires once, the bar
        // hides and the last drawn label is 100%.
        ApkLoading.Instance.SetProgress(1);
        Assert.True(RunUntil(() => ended == 1));
        Assert.False(Child("ProBar").activeInHierarchy);
        Assert.Contains("[Txt_ProcessNum] 100%", Output);

        // shown again at once: it stays until its own end, whose callback may set the next one
        ApkLoading.Instance.ShowProgress("进入游戏", 0.5f, () =>
        {
            ended++;
            // This Show inside the end callback takes effect, and the Hide further down runs its
            // callback, so again becomes 1.
            ApkLoading.Instance.Show(string.Empty, () => again++);
        });
        // Held at 0.5 for 300 ms, the second show makes no end call and keeps the bar visible.
        RunUntil(() => false, 300);
        Assert.Equal(1, ended);
        Assert.True(Child("ProBar").activeInHierarchy);
        ApkLoading.Instance.SetProgress(1);
        Assert.True(RunUntil(() => ended == 2));
        ApkLoading.Instance.Hide();
        Assert.Equal(1, again);
    }

    [Fact]
    public void ApkLoadingShowsItsLabelsVersionAndTip()
    {
        ApkLoading.Instance.Show();
        ApkLoading.Instance.ShowCenterLabel("正在检查更新");
        Assert.True(Child("CenterLabel").activeInHierarchy);
        Assert.Equal("正在检查更新", TextOf("Txt_Center"));
        ApkLoading.Instance.HideCenterLabel();
        Assert.False(Child("CenterLabel").activeInHierarchy);

        ApkLoading.Instance.SetClientVersion();
        // The label is "版本号 0." followed by the app version and resource version from
        // SystemConfig.
        Assert.Equal("版本号 0." + SystemConfig.AppVersion + "." + SystemConfig.ResVersion, TextOf("Txt_Version"));
        // The tip is whichever entry of LoadingTipConst.tipArr was picked.
        Assert.Contains(TextOf("Txt_Tip"), LoadingTipConst.tipArr);
        ApkLoading.Instance.SetNoUseInfoShow(false);
        Assert.False(Child("Txt_NoUse").activeSelf);
    }

    [Fact]
    public void ShortAlertShowsTheCentreButtonWhoseClickRunsTheHandlerAndHides()
    {
        int sure = 0;
        // With gmUrl set, the alert text gets it appended on a new line.
        SystemConfig.gmUrl = "gm";
        SystemAlert.Instance.Show("检测到有新版本", () => sure++, "前往");
        Assert.Equal("检测到有新版本\ngm", TextOf("Txt_Center"));
        Assert.Equal("前往", TextOf("TxtCenter"));
        // Given one handler, the alert shows only the centre button, labelled by the last
        // argument.
        Assert.False(Child("Btn_Sure").activeSelf);
        Assert.False(Child("Btn_Cancel").activeSelf);

        Click("Btn_Center");
        Assert.Equal(1, sure);
        Assert.False(Child("Txt_Center").activeInHierarchy);
    }

    [Fact]
    public void LongAlertOffersSureAndCancel()
    {
        int cancel = 0;
        // a handler may open the next alert, whose handlers then run
        SystemAlert.Instance.Show("是否重新连接", () =>
        {
            SystemAlert.Instance.Show("是否重新连接", () => { }, () => cancel++, "确定", "取消");
        }, () => { }, "确定", "取消");
        Click("Btn_Sure");
        // Given two handlers, the alert uses the sure-and-cancel layout and hides the centre
        // button.
        Assert.False(Child("Btn_Center").activeSelf);
        Assert.Equal("取消", TextOf("TxtCancel"));
        Click("Btn_Cancel");
        Assert.Equal(1, cancel);
    }

    [Fact]
    public void LoadingViewDrawsItsProcessUntilOneHundred()
    {
        LoadingView.Instance.Show();
        LoadingView.Instance.SetProcess(40);
        Assert.True(Shown("[LoadingView(Clone)] 加载中..."));
        Assert.True(Shown("[LoadingView(Clone)] 40%"));
        LoadingView.Instance.SetProcess(100);
        // Setting currentProcess below 100 after it has reached 100 must not redraw, so 70% never
        // appears within 200 ms.
        LoadingView.Instance.currentProcess = 70;
        Assert.False(Shown("70%", 200));
    }
}
