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
        Assert.Null(queue.Dequeue());
    }
}
