// Stand-in for Unity's UI and events (not Unity itself): the widgets the game's views hold. A Text
// writes its new text to the console, as the player would see it.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction _calls;

        public void AddListener(UnityAction call)
        {
            _calls += call;
        }

        public void Invoke()
        {
            if (_calls != null)
            {
                _calls();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        string _text = string.Empty;
        public TextAnchor alignment;

        public string text
        {
            get { return _text; }
            set
            {
                if (value != _text)
                {
                    _text = value;
                    Console.WriteLine("[" + name + "] " + value);
                }
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        float _value;

        public float value
        {
            get { return _value; }
            set { _value = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }

    public class Image : MonoBehaviour
    {
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
