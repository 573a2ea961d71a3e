using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// Timers run on the main thread by MainDriver: the first call after delay ms, then one every
    /// interval ms (0: once). Keys start at 1, so 0 can mean "no timer".
    /// </summary>
    public class EventQueue
    {
        private class Timer
        {
            public long due;
            public uint interval;
            public Action action;
        }

        private static readonly Dictionary<uint, Timer> _timers = new Dictionary<uint, Timer>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static uint _lastKey;

        public static uint AddTimer(uint delay, uint interval, Action action)
        {
            _timers[++_lastKey] = new Timer { due = _clock.ElapsedMilliseconds + delay, interval = interval, action = action };
            return _lastKey;
        }

        /// <summary>
        /// 0 or a key that is gone does nothing.
        /// </summary>
        public static void DelTimer(uint key)
        {
            _timers.Remove(key);
        }

        /// <summary>
        /// Runs the due timers; MainDriver calls it once a frame.
        /// </summary>
        public static void Update()
        {
            long now = _clock.ElapsedMilliseconds;
            foreach (KeyValuePair<uint, Timer> pair in _timers.Where(p => p.Value.due <= now).ToList())
            {
                // A timer that ran before it this frame may have deleted it.
                if (!_timers.ContainsKey(pair.Key))
                {
                    continue;
                }
                if (pair.Value.interval == 0)
                {
                    _timers.Remove(pair.Key);
                }
                pair.Value.due = now + pair.Value.interval;
                pair.Value.action();
            }
        }
    }
}
