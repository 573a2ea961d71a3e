/*
 * Starts Main against a served 200 answer and checks that it reaches game entry with the version
 * label, full progress and a hidden bar.
 */
using UnityEngine;
using Xunit;

public class MainTest : Scene
{
    [Fact]
    public void StartsAsThePlayerDoesAndEntersTheGame()
    {
        Write(Answer("200"));
        Serve();
        GameObject main = new GameObject("Main", typeof(Main));
        Assert.True(Shown("--->进入游戏"));
        Assert.Contains("[Txt_Version] 版本号 0.1.", Output);
        Assert.Contains("[Txt_ProcessNum] 100%", Output);
        Assert.False(Child("ProBar").activeInHierarchy);
        Object.DestroyImmediate(main);
    }
}
