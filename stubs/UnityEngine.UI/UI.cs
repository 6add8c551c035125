// Stand-in of the Unity engine, for running the game's scripts here: UI components. Nothing is
// drawn; each keeps the values the scripts set and read.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        public void SetNativeSize()
        {
            if (sprite)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }

    /// <summary>Clips its children to its rect: nothing outside it is seen.</summary>
    public class RectMask2D : MonoBehaviour
    {
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && gameObject.activeInHierarchy)
            {
                onClick.Invoke();
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    /// <summary>Setting isOn to a new value raises onValueChanged; turning one toggle of a group on
    /// turns the others off.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        ToggleGroup toggleGroup;

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                toggleGroup = value;
                value.toggles.Add(this);
            }
        }

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (value && toggleGroup)
                {
                    foreach (Toggle other in toggleGroup.toggles.ToArray())
                    {
                        if (other != this)
                        {
                            other.isOn = false;
                        }
                    }
                }
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!interactable || !gameObject.activeInHierarchy || (on && toggleGroup && !toggleGroup.allowSwitchOff))
            {
                return;
            }
            isOn = !on;
        }
    }

    public class Slider : Selectable
    {
        float current;
        float max = 1f;

        public float minValue;

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                this.value = current;
            }
        }

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, minValue, max); }
        }
    }

    /// <summary>Moves its content: a drag by the pointer's delta, and the normalized position over
    /// the span of the content's children less the view's width.</summary>
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true;

        float Range
        {
            get
            {
                if (content.childCount == 0)
                {
                    return 0;
                }
                float min = float.MaxValue;
                float max = float.MinValue;
                for (int i = 0; i < content.childCount; i++)
                {
                    RectTransform child = (RectTransform)content.GetChild(i);
                    min = Math.Min(min, child.anchoredPosition.x - child.pivot.x * child.sizeDelta.x);
                    max = Math.Max(max, child.anchoredPosition.x + (1 - child.pivot.x) * child.sizeDelta.x);
                }
                return Math.Max(0, max - min - ((RectTransform)transform).sizeDelta.x);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return Range == 0 ? 0 : -content.anchoredPosition.x / Range; }
            set { content.anchoredPosition = new Vector2(-value * Range, content.anchoredPosition.y); }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (horizontal)
            {
                content.anchoredPosition += new Vector2(eventData.delta.x, 0);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
