using System;
using Assets.Plugins.Scripts.Comlib.Tools;
using Assets.Plugins.Scripts.Util;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// Any thread hands an action to Invoke; Update runs them on the main thread, then the due
    /// timers of EventQueue.
    /// </summary>
    public class MainDriver : Single<MainDriver>
    {
        private readonly SafeQueue<Action> _actions = new SafeQueue<Action>();

        public void Invoke(Action action)
        {
            _actions.Enqueue(action);
        }

        void Update()
        {
            Action action;
            while ((action = _actions.Dequeue()) != null)
            {
                action();
            }
            EventQueue.Update();
        }
    }
}
