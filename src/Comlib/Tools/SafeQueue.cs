/*
 * A generic FIFO queue shared across threads, where every operation first takes a spin lock by
 * atomically swapping _isTaken to 1 and releases it with a volatile write of 0 in a finally block.
 * Enqueue and Dequeue spin without limit until the lock is free, while TryEnqueue and TryDequeue
 * give up after trycount attempts and report failure through their bool result. Dequeue returns
 * the type's default value when the queue is empty.
 */
using System.Collections.Generic;
using System.Threading;

namespace Assets.Plugins.Scripts.Comlib.Tools
{
    /// <summary>
    /// Access to the inner queue is guarded by a spin lock held in _isTaken, where 0 means free and
    /// 1 means held.
    /// </summary>
    public class SafeQueue<TType>
    {
        private readonly Queue<TType> _queue;
        private int _isTaken;
        /// <summary>
        /// Upper bound on lock attempts in the Try methods; each attempt is one
        /// Interlocked.Exchange with no sleep or yield in between.
        /// </summary>
        private int trycount = 300000;

        public SafeQueue()
        {
            _queue = new Queue<TType>();
        }

        public void Enqueue(TType t)
        {
            try
            {
                while (Interlocked.Exchange(ref _isTaken, 1) != 0) ;
                _queue.Enqueue(t);
            }
            finally
            {
                Thread.VolatileWrite(ref _isTaken, 0);
            }
        }


        public TType Dequeue()
        {
            try
            {
                while (Interlocked.Exchange(ref _isTaken, 1) != 0) ;
                if (_queue.Count > 0)
                {
                    return _queue.Dequeue();
                }
                // An empty queue yields default(TType), so a caller cannot tell an empty queue
                // from a stored default value; TryDequeue reports that case through its result
                // instead.
                return default(TType);
            }
            finally
            {
                Thread.VolatileWrite(ref _isTaken, 0);
            }

        }

        public bool TryEnqueue(TType t)
        {
            var taken = false;
            try
            {
                for (var i = 0; i < trycount; i++)
                {
                    if (Interlocked.Exchange(ref _isTaken, 1) == 0)
                    {
                        taken = true;
                        _queue.Enqueue(t);
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                // Releasing only when taken is set keeps a failed attempt from clearing a lock
                // that another thread holds.
                if (taken)
                {
                    Thread.VolatileWrite(ref _isTaken, 0);
                }
            }
        }
        public bool TryDequeue(out TType t)
        {
            var taken = false;
            try
            {
                for (var i = 0; i < trycount; i++)
                {
                    if (Interlocked.Exchange(ref _isTaken, 1) == 0)
                    {
                        taken = true;
                        if (_queue.Count > 0)
                        {
                            t = _queue.Dequeue();
                            return true;
                        }
                    }
                }
                t = default(TType);
                return false;
            }
            finally
            {
                if (taken)
                {
                    Thread.VolatileWrite(ref _isTaken, 0);
                }
            }
        }
    }
}
