/*
 * Checks that MainDriver runs an action handed in from another thread on the thread that runs the
 * frames, and that EventQueue timers fire when due and stop once deleted.
 */
using System.Threading;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Util;
using UnityEngine;
using Xunit;

public class MainDriverTest : Scene
{
    [Fact]
    public void RunsHandedActionsAndDueTimersOnTheMainThread()
    {
        int mainThread = Thread.CurrentThread.ManagedThreadId, ranOn = 0, once = 0, every = 0;
        new Thread(() => Single<MainDriver>.Instance.Invoke(() => ranOn = Thread.CurrentThread.ManagedThreadId)).Start();
        uint onceKey = EventQueue.AddTimer(200, 0, () => once++);
        // After one frame, the 200 ms timer is not yet due, while this zero-delay timer has
        // already fired once.
        uint everyKey = EventQueue.AddTimer(0, 20, () => every++);
        Assert.NotEqual(0u, onceKey);
        Frame.Run();
        Assert.Equal(0, once);
        Assert.Equal(1, every);

        RunUntil(() => false, 400);
        Assert.Equal(1, once);
        Assert.InRange(every, 3, 21);
        EventQueue.DelTimer(everyKey);
        EventQueue.DelTimer(0);
        int stopped = every;
        RunUntil(() => false, 100);
        Assert.Equal(stopped, every);
        Assert.True(RunUntil(() => ranOn == mainThread));
    }
}
