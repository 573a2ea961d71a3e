/*
 * Runs UpdateManager's update check end to end against UpdateServer, which serves the check answer
 * and the packages from the test's folder. Each test writes an answer with a code (200 for no
 * update, 301 for an app package, 302 for diff packages), serves it, calls CheckUpdate and runs
 * frames until the game is entered, an alert appears or quit is requested. The helpers build zip
 * packages with their MD5 and their size in KB, and find installed files under OutsideResPath.
 * HttpDownLoad and the size formatters are also tested on their own.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Assets.Plugins.Scripts.Comlib.Tools;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.SendLose;
using Assets.Plugins.Scripts.Util;
using LitJson;
using UnityEngine;
using Xunit;

public class UpdateManagerTest : Scene
{
    /// <summary>
    /// Counts the calls of the enter-game callback, so a test can check that it ran exactly once or
    /// never.
    /// </summary>
    int entered;

    /// <summary>
    /// Shows the loading screen and starts the check; enterGame runs inside the callback after the
    /// count, so a test can inspect files at the moment of entry.
    /// </summary>
    void CheckUpdate(Action enterGame = null)
    {
        ApkLoading.Instance.Show();
        UpdateManager.Instance.CheckUpdate(() =>
        {
            entered++;
            if (enterGame != null)
            {
                enterGame();
            }
        });
    }

    static string Md5(byte[] data)
    {
        // Upper-case hex without dashes; for example, the bytes 0x0A 0xFF give 0AFF.
        return BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "");
    }

    static byte[] Bytes(int count)
    {
        byte[] data = new byte[count];
        // Seeding with count gives the same bytes on every run for a given size.
        new System.Random(count).NextBytes(data);
        return data;
    }

    /// <summary>A zip on the server holding entry, as an item of UpdateList.</summary>
    JsonData Package(string name, string entry, int version, int size = 100)
    {
        // The entry is stored without compression, so the zip holds the size bytes as they are.
        using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, name), ZipArchiveMode.Create))
        using (Stream stream = zip.CreateEntry(entry, CompressionLevel.NoCompression).Open())
        {
            stream.Write(Bytes(size), 0, size);
        }
        // data is the finished zip: its MD5 becomes the sign, and its whole KB, rounded down,
        // becomes the size, so a zip under 1024 bytes has size 0.
        byte[] data = File.ReadAllBytes(Path.Combine(folder, name));
        // url2 starts empty, so a package has no second address unless the test sets one.
        JsonData package = JsonMapper.ToObject("{\"url2\":\"\"}");
        package["url"] = url + name;
        package["sign"] = Md5(data);
        package["size"] = (data.Length / 1024).ToString();
        package["version"] = version.ToString();
        return package;
    }

    void WriteDiff(params JsonData[] packages)
    {
        JsonData answer = Answer("302");
        // UpdateList starts as an empty array, so Add appends the packages in the order given.
        answer["UpdateList"] = JsonMapper.ToObject("[]");
        foreach (JsonData package in packages)
        {
            answer["UpdateList"].Add(package);
        }
        Write(answer);
    }

    static string Res(string file)
    {
        return Path.Combine(SystemConfig.OutsideResPath, file);
    }

    [Fact]
    public void NoUpdateKeepsTheServersAnswerAndEntersTheGame()
    {
        Write(Answer("200"));
        Serve();
        CheckUpdate();
        // One frame is enough for the check label to be drawn before any answer arrives.
        Frame.Run();
        Assert.Contains("[Txt_Center] 正在检查更新", Output);
        Assert.True(RunUntil(() => entered == 1));
        // The app type, app version and resource version go out as query arguments, and the server
        // logs the path with its query.
        Assert.Contains("GET /check?appType=1&appVersion=1&resVersion=", Output);
        Assert.Equal("127.0.0.1", Main.clientIp);
        Assert.Equal(3, Main.REAL_PFNUM);
        Assert.Equal("pf3", Main.GetPfName());
        Assert.Equal(5, Main.REAL_AGENTID);
        Assert.Equal("ag5", Main.GetAgentName());
        Assert.Equal(url + "res/", SystemConfig.resStaticAddr);
        // The answer's upf value is saved under upfNum in ExtCfg.json.
        Assert.Contains("\"upfNum\":\"2\"", File.ReadAllText(Application.persistentDataPath + "/ExtCfg.json"));
    }

    [Fact]
    public void UnreachableServerAsksAgainOrQuits()
    {
        // Serve is never called, so nothing listens on the port and the request fails.
        CheckUpdate();
        Assert.True(Shown("连接不到服务器，是否重新连接"));
        Click("Btn_Sure");
        // Sure starts a retry that fails again, so the alert returns and two request errors are
        // logged in all.
        Assert.True(RunUntil(() => Child("Btn_Sure").activeInHierarchy));
        Assert.Equal(2, Regex.Matches(Output, "http get error").Count);
        // Cancel on this alert requests quit, and the game is never entered.
        Click("Btn_Cancel");
        Assert.True(Application.quitRequested);
        Assert.Equal(0, entered);
    }

    [Fact]
    public void DiffUpdateOnWifiInstallsEveryPackageThenEntersOnce()
    {
        // The packages are listed with the highest version first, and both must be installed by
        // the time of entry.
        WriteDiff(Package("res_3.zip", "ui/one.txt", 3), Package("res_2.zip", "two.txt", 2));
        Serve();
        bool allIn = false;
        CheckUpdate(() => allIn = File.Exists(Res("ui/one.txt")) && File.Exists(Res("two.txt")));
        Assert.True(RunUntil(() => entered == 1));
        Assert.True(allIn);
        Assert.Contains("正在安装游戏数据", Output);
        // ResVersion ends at 3, the highest package version, and the download folder is removed.
        Assert.Equal("3", SystemConfig.ResVersion);
        Assert.False(Directory.Exists(SystemConfig.DownPath));
        // More frames must not enter the game a second time.
        RunUntil(() => false, 300);
        Assert.Equal(1, entered);
    }

    [Fact]
    public void DiffUpdateOnMobileDataAsksWithTheTotalSize()
    {
        JsonData first = Package("res_2.zip", "two.txt", 2), second = Package("res_3.zip", "one.txt", 3);
        // The sizes are overridden to 300 + 900 = 1200 KB, and 1200 / 1024 ≈ 1.17 is shown as
        // 1.2MB.
        first["size"] = "300";
        second["size"] = "900";
        WriteDiff(first, second);
        Serve();
        // On mobile data the check asks before downloading.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        CheckUpdate();
        Assert.True(Shown("检测到新版本更新，总大小为1.2MB"));
        Click("Btn_Cancel");
        Assert.True(Application.quitRequested);
        // Cancel quits before any package file is written.
        Assert.False(File.Exists(SystemConfig.DownPath + "/res_2.zip"));
    }

    [Fact]
    public void DiffUpdateFallsBackToUrl2AndAsksAgainWhenBothFail()
    {
        JsonData first = Package("res_2.zip", "two.txt", 2), second = Package("res_3.zip", "one.txt", 3);
        // The first package's url is missing, but its url2 holds the file; the second has a wrong
        // sign and a missing url2, so it fails both ways.
        first["url2"] = first["url"];
        first["url"] = url + "missing/res_2.zip";
        second["url2"] = url + "missing/res_3.zip";
        second["sign"] = "0";
        WriteDiff(first, second);
        Serve();
        CheckUpdate();
        Assert.True(Shown("下载差异包失败，是否重新下载"));
        // The first package is installed even though the retry alert appears for the second.
        Assert.True(File.Exists(Res("two.txt")));
        Assert.False(File.Exists(Res("one.txt")));
        Assert.Equal(0, entered);
    }

    [Fact]
    public void IpaBuildKeepsEachUnzippedFilesVersion()
    {
        // With AppType set to 2, the package version 7 is stored in PlayerPrefs under the entry's
        // path.
        SetSysCfg("AppType", "2");
        WriteDiff(Package("res_7.zip", "ui/seven.txt", 7));
        Serve();
        CheckUpdate();
        Assert.True(RunUntil(() => entered == 1));
        Assert.Equal(7, PlayerPrefs.GetInt("ui/seven.txt"));
    }

    [Fact]
    public void AppUpdateResumesThePartApkFromNewPacket2AndInstallsIt()
    {
        byte[] apk = Bytes(100 * 1024);
        Directory.CreateDirectory(folder + "/apk");
        File.WriteAllBytes(folder + "/apk/game.apk", apk);
        Directory.CreateDirectory(SystemConfig.DownPath);
        // The first 40 KB are already in DownPath, so 100 - 40 = 60 KB remain, as the alert says.
        File.WriteAllBytes(SystemConfig.DownPath + "/game.apk", apk.Take(40 * 1024).ToArray());
        JsonData answer = Answer("301");
        answer["newPacket"] = url + "missing/game.apk";
        // newPacket points to a missing path, and the Range request logged below is the one for
        // newPacket2.
        answer["newPacket2"] = url + "apk/game.apk";
        answer["sign"] = Md5(apk);
        answer["size"] = "100";
        Write(answer);
        Serve();
        CheckUpdate();
        Assert.True(Shown("当前有新的游戏版本，剩余60KB资源等待下载"));
        Click("Btn_Sure");
        Assert.True(Shown("currentActivity.InstallAPK(" + SystemConfig.DownPath + "/game.apk)"));
        // The resumed request starts at byte 40 * 1024 = 40960; there are two spaces because the
        // logged body is empty.
        Assert.Contains("GET /apk/game.apk  Range: bytes=40960-", Output);
        Assert.Equal(apk, File.ReadAllBytes(SystemConfig.DownPath + "/game.apk"));
        // Quit is not requested at the moment of install, but it is within 3 seconds.
        Assert.False(Application.quitRequested);
        Assert.True(RunUntil(() => Application.quitRequested, 3000));
    }

    [Fact]
    public void AppUpdateWithoutSizeSendsToTheStore()
    {
        // Without a sign or a size, the answer leads to a single-button alert whose click quits.
        JsonData answer = Answer("301");
        answer["newPacket"] = url + "game.apk";
        Write(answer);
        Serve();
        CheckUpdate();
        Assert.True(Shown("检测到有新版本，请前往商店进行更新！"));
        Click("Btn_Center");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void IphoneAppUpdateGoesToTheStoreOrInDebugToTheManifest()
    {
        JsonData answer = Answer("301");
        // The 7 in the debug manifest address matches v=7 here, and ag5 and pf3 come from this
        // answer.
        answer["newPacket"] = url + "game.ipa?v=7";
        Write(answer);
        Serve();
        Application.platform = RuntimePlatform.IPhonePlayer;
        CheckUpdate();
        Assert.True(Shown("亲爱的玩家，我们已经发布了全新版本"));
        Click("Btn_Center");
        Assert.True(Application.quitRequested);

        // With Debug set to 1 on the same iPhone platform, the store alert becomes the install
        // alert.
        SetSysCfg("Debug", "1");
        CheckUpdate();
        Assert.True(Shown("ios更新完整包，点击确定安装新版本！"));
        Click("Btn_Center");
        Assert.Contains("OpenURL itms-services://?action=download-manifest&url=https://ios.static.game.example/7/ag5_pf3_test.plist", Output);
    }

    [Fact]
    public void LosingWifiPausesTheDownloadUntilSureOrTheNetworkComesBack()
    {
        // 1344 KB served at 64 KB a second takes about 21 seconds, so the network can change
        // mid-download.
        byte[] apk = Bytes(1344 * 1024);
        File.WriteAllBytes(folder + "/game.apk", apk);
        JsonData answer = Answer("301");
        answer["newPacket"] = url + "game.apk";
        answer["newPacket2"] = "";
        answer["sign"] = Md5(apk);
        answer["size"] = "1344";
        Write(answer);
        Serve(64);
        CheckUpdate();
        // 1344 / 1024 ≈ 1.31, shown as 1.3MB.
        Assert.True(Shown("总大小为1.3MB"));
        Click("Btn_Sure");
        Assert.True(RunUntil(() => File.Exists(SystemConfig.DownPath + "/game.apk")));
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        // Moving to mobile data pauses the download and shows this alert within 7 seconds.
        Assert.True(Shown("资源等待下载，建议在wifi环境下更新", 7000));
        RunUntil(() => false, 200);
        // The file keeps the same length over 300 ms, so no bytes arrive while paused.
        long paused = new FileInfo(SystemConfig.DownPath + "/game.apk").Length;
        RunUntil(() => false, 300);
        Assert.Equal(paused, new FileInfo(SystemConfig.DownPath + "/game.apk").Length);
        Click("Btn_Center");
        // sure on mobile data: the next checks let it go on there
        Assert.False(RunUntil(() => HttpDownLoad.Instance.IsPauseState(), 5500));

        // Losing the network altogether pauses the download again.
        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.True(RunUntil(() => HttpDownLoad.Instance.IsPauseState(), 7000));
        // Back on Wi-Fi the download finishes; the two Range requests are the two resumptions, and
        // the file matches byte for byte.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(Shown("InstallAPK", 20000));
        Assert.Equal(apk, File.ReadAllBytes(SystemConfig.DownPath + "/game.apk"));
        Assert.Equal(2, Regex.Matches(Output, "GET /game.apk  Range").Count);
    }

    [Fact]
    public void Md5MismatchFailsTheTaskAndDropsItsFile()
    {
        // The served file holds three bytes, so its MD5 cannot equal the sign "0".
        File.WriteAllText(Path.Combine(folder, "res.zip"), "zip");
        Serve();
        Directory.CreateDirectory(SystemConfig.DownPath);
        string file = SystemConfig.DownPath + "/res.zip";
        DownTask failed = null;
        bool error = false;
        HttpDownLoad.Instance.AddDownQueue(new DownTask
        {
            url = url + "res.zip", fileName = file, md5 = "0", Progress = (rate, mLab, size) => { },
            CompleteFunc = task => { }, FailFunc = task => failed = task
        });
        // The mismatch fires the error callback, hands the task to FailFunc and deletes the
        // downloaded file.
        HttpDownLoad.Instance.StartDownloadTask(() => { }, () => error = true);
        Assert.True(RunUntil(() => error));
        Assert.NotNull(failed);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void SizesShowInKbBelowOneMb()
    {
        // AutoKbOrMb takes KB (1023 stays in KB, 1536 / 1024 = 1.5MB); AutoByteOrMb takes bytes,
        // so 1048575, one byte short of 1 MB, shows as 1024KB.
        Assert.Equal("1023KB", UpdateManager.AutoKbOrMb(1023));
        Assert.Equal("1.5MB", UpdateManager.AutoKbOrMb(1536));
        Assert.Equal("1024KB", UpdateManager.AutoByteOrMb(1048575));
        Assert.Equal("1MB", UpdateManager.AutoByteOrMb(1048576));
    }

    [Fact]
    public void SendLoseReportsTheStepToTheStatisticsAddress()
    {
        Serve();
        GameSendLose.SendLose("10203");
        // The report is a POST whose body begins with the step and then pfId, and the server logs
        // that body after the path.
        Assert.True(Shown("POST /stat step=10203&pfId="));
    }
}
