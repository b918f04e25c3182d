// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events): UI components hold their state; Button.onClick runs listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        // Kept as System.Action so that Instantiate copies the listeners as they are.
        private List<Action> listeners = new List<Action>();

        public void AddListener(UnityAction call) { listeners.Add(call.Invoke); }

        public void Invoke()
        {
            foreach (Action call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        private Sprite myOverrideSprite;

        // The override when set, else sprite (as Unity).
        public Sprite overrideSprite
        {
            get { return myOverrideSprite != null ? myOverrideSprite : sprite; }
            set { myOverrideSprite = value; }
        }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
    }

    public class Shadow : Behaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Canvas : Behaviour
    {
    }
}
