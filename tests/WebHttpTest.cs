/*
 * Tests WebHttp's blocking and callback GET and POST helpers against a local server started by
 * Serve, checking decoded replies and the null, empty or false results on failure.
 */
using System.IO;
using System.Threading;
using Assets.Plugins.Scripts.DownUpdate;
using LitJson;
using Xunit;

public class WebHttpTest : Scene
{
    /// <summary>
    /// The success callback stores the JSON and the error callback only releases the wait, so null
    /// means the error path ran; the test fails if neither fires within ten seconds.
    /// </summary>
    static JsonData Wait(System.Action<System.Action<JsonData>, System.Action> call)
    {
        JsonData got = null;
        ManualResetEvent done = new ManualResetEvent(false);
        call(json => { got = json; done.Set(); }, () => done.Set());
        Assert.True(done.WaitOne(10000));
        return got;
    }

    [Fact]
    public void GetsAndPostsToTheServer()
    {
        File.WriteAllText(Path.Combine(folder, "answer"), "{\"code\":\"302\"}");
        Serve();
        // The query string still reaches the "answer" file.
        Assert.Equal("302", WebHttp.HttpGet(url + "answer?v=1")["code"].ToString());
        Assert.Equal("{\"code\":\"302\"}", WebHttp.HttpGetString(url + "answer"));
        Assert.True(WebHttp.HttpPost(url + "answer", "{\"step\":1}"));
        Assert.Equal("{\"code\":\"302\"}", WebHttp.HttpPostReturn(url + "answer", "step=2", false));
        Assert.Equal("302", Wait((fun, err) => WebHttp.AsynHttpGet(url + "answer", fun, err))["code"].ToString());
        Assert.Equal("302", Wait((fun, err) => WebHttp.AsynHttpGetWin(url + "answer", fun, err))["code"].ToString());
        Assert.Contains("[UpdateServer] POST /answer {\"step\":1}", Output);
        Assert.Contains("[UpdateServer] POST /answer step=2", Output);
    }

    [Fact]
    public void FailuresGiveNullEmptyOrFalseAndCallErrFun()
    {
        File.WriteAllText(Path.Combine(folder, "page"), "<html>");
        Serve();
        // A body that isn't JSON yields null, like a missing file.
        Assert.Null(WebHttp.HttpGet(url + "page"));
        Assert.Null(WebHttp.HttpGet(url + "missing"));
        Assert.False(WebHttp.HttpPost(url + "missing", "step=1"));
        Assert.Null(Wait((fun, err) => WebHttp.AsynHttpGetWin(url + "page", fun, err)));

        // No listener is expected on loopback port 1, so these calls fail to connect.
        string closed = "http://127.0.0.1:1/answer";
        Assert.Equal(string.Empty, WebHttp.HttpGetString(closed));
        Assert.Equal(string.Empty, WebHttp.HttpPostReturn(closed, "step=1"));
        Assert.Null(Wait((fun, err) => WebHttp.AsynHttpGet(closed, fun, err)));
    }
}
