// Stand-in for Unity's UI: Canvas, CanvasGroup and Rect in UnityEngine; Text, Image, Button and
// ScrollRect in UnityEngine.UI. Plain values, nothing is drawn or laid out; a Button clicks when
// the host invokes its onClick, a ScrollRect scrolls when the host moves its content.
// (RectTransform is in Object.cs.)
using UnityEngine.Events;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent {}

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ScrollRect : Behaviour
    {
        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> {}

        public RectTransform content;
        public RectTransform viewport;
        public bool vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    }
}
