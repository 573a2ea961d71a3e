/*
 * Checks that SafeQueue keeps first-in first-out order when filled on another thread, and that its
 * Try methods fail without clearing a lock flag that is already set.
 */
using System.Reflection;
using System.Threading.Tasks;
using Assets.Plugins.Scripts.Comlib.Tools;
using Xunit;

public class SafeQueueTest
{
    [Fact]
    public void KeepsOrderAcrossThreads()
    {
        SafeQueue<string> queue = new SafeQueue<string>();
        Task.Run(() =>
        {
            for (int i = 0; i < 1000; i++)
            {
                queue.Enqueue(i.ToString());
            }
        }).Wait();
        for (int i = 0; i < 1000; i++)
        {
            Assert.Equal(i.ToString(), queue.Dequeue());
        }
        // An empty queue answers Dequeue with null, not an exception.
        Assert.Null(queue.Dequeue());
    }

    [Fact]
    public void TryMethodsReleaseOnlyTheLockTheyTook()
    {
        SafeQueue<string> queue = new SafeQueue<string>();
        FieldInfo taken = typeof(SafeQueue<string>).GetField("_isTaken", BindingFlags.NonPublic | BindingFlags.Instance);
        string t;
        // another thread holds the lock for all attempts
        taken.SetValue(queue, 1);
        Assert.False(queue.TryEnqueue("a"));
        Assert.False(queue.TryDequeue(out t));
        // The flag is still 1, so a failed attempt leaves alone a lock it never took.
        Assert.Equal(1, taken.GetValue(queue));

        taken.SetValue(queue, 0);
        Assert.True(queue.TryEnqueue("a"));
        Assert.True(queue.TryDequeue(out t));
        Assert.Equal("a", t);
        Assert.False(queue.TryDequeue(out t));
        // After a successful enqueue and dequeue and a failed dequeue on the empty queue, the flag
        // is back to 0.
        Assert.Equal(0, taken.GetValue(queue));
    }
}
