using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.Util;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UpdateServer;
using Xunit;

/// <summary>
/// Each test starts from the scene that the player makes (a UIRoot canvas, Android on Wi-Fi) and
/// runs the stand-in's frames itself; the console, where the stand-in shows what a player sees, is
/// read back.
/// </summary>
public abstract class Scene : IDisposable
{
    static readonly StringBuilder output = new StringBuilder();
    static readonly TextWriter console = TextWriter.Synchronized(new StringWriter(output));
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "update-server");
    protected readonly string url = SystemConfig.GetSysCfg("UpdateUrl").Replace("/check", "/");
    static readonly FieldInfo sysCfg = typeof(SystemConfig).GetField("_sysCfg", BindingFlags.NonPublic | BindingFlags.Static);
    Server _server;

    static Scene()
    {
        Console.SetOut(console);
    }

    protected Scene()
    {
        if (Main.uiRoot != null)
        {
            ApkLoading.Instance.Dispose();
            SystemAlert.Instance.Hide();
            UnityEngine.Object.DestroyImmediate(Main.uiRoot);
        }
        Main.uiRoot = new GameObject("UIRoot", typeof(RectTransform));
        Application.platform = RuntimePlatform.Android;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.quitRequested = false;
        SystemConfig.gmUrl = string.Empty;
        // MainDriver is made on the thread that runs the frames, as Main does
        Single<MainDriver>.Instance.enabled = true;
        // the timers that earlier tests left running
        for (uint key = EventQueue.AddTimer(0, 0, null); key > 0; key--)
        {
            EventQueue.DelTimer(key);
        }
        foreach (string dir in new[] { folder, Application.persistentDataPath })
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
        Directory.CreateDirectory(folder);
        lock (console)
        {
            output.Clear();
        }
    }

    public void Dispose()
    {
        if (_server != null)
        {
            _server.Stop();
        }
        // the build config is read again from its file
        sysCfg.SetValue(null, null);
    }

    /// <summary>Starts the stand-in update server over folder at the build config's port.</summary>
    protected void Serve(int rateKb = 0)
    {
        _server = new Server(new Uri(url).Port, folder, rateKb);
        _server.Start();
        File.WriteAllText(Path.Combine(folder, "stat"), "ok");
    }

    /// <summary>The update check's answer with the server's ids; the test adds the rest.</summary>
    protected JsonData Answer(string code)
    {
        JsonData answer = JsonMapper.ToObject("{\"srcIp\":\"127.0.0.1\",\"pfId\":\"3\",\"pfName\":\"pf3\",\"agentId\":\"5\",\"agentName\":\"ag5\",\"upf\":\"2\",\"gmUrl\":\"\"}");
        answer["code"] = code;
        answer["resStatic"] = url + "res/";
        return answer;
    }

    protected void Write(JsonData answer)
    {
        File.WriteAllText(Path.Combine(folder, "check"), answer.ToJson());
    }

    /// <summary>Sets a key of the build config for this test.</summary>
    protected void SetSysCfg(string key, string value)
    {
        SystemConfig.GetSysCfg(key);
        ((JsonData)sysCfg.GetValue(null))[key] = value;
    }

    protected static string Output
    {
        get
        {
            lock (console)
            {
                return output.ToString();
            }
        }
    }

    protected static bool RunUntil(Func<bool> done, int ms = 10000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < ms)
        {
            Frame.Run();
            Thread.Sleep(10);
        }
        return done();
    }

    protected static bool Shown(string text, int ms = 10000)
    {
        return RunUntil(() => Output.Contains(text), ms);
    }

    protected static GameObject Child(string name)
    {
        return GameObjectUtil.GetChildObjByName(Main.uiRoot.transform, name);
    }

    protected static void Click(string button)
    {
        Assert.True(Child(button).activeInHierarchy, button);
        Child(button).GetComponent<Button>().onClick.Invoke();
    }
}
