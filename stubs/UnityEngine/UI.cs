// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): widgets as plain components.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction c in calls.ToArray())
            {
                c();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> c in calls.ToArray())
            {
                c(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>
    /// The body is empty: unlike Unity's event system, this one reads no input and sends no pointer
    /// events.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored and not stored, whereas Unity's event data keeps
        /// it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Where the screen point's ray meets the rect's plane, in the rect's local space. A null
        /// camera means a screen-space overlay canvas, whose world units are screen pixels.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(screenPoint, Vector3.forward);
            Vector3 n = rect.rotation * Vector3.forward;
            float dn = Vector3.Dot(n, ray.direction);
            if (Math.Abs(dn) < 1e-6f)
            {
                return false;
            }
            float t = Vector3.Dot(n, rect.position - ray.origin) / dn;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(t));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Image : MaskableGraphic
    {
        private Sprite overrideValue;
        private float fill = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Shown instead of sprite when set; reads back as the sprite shown.</summary>
        public Sprite overrideSprite
        {
            get { return overrideValue != null ? overrideValue : sprite; }
            set { overrideValue = value; }
        }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    /// <summary>A pointer click on an active, interactable button invokes onClick.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any click counts, since this pointer data carries no button; Unity's button ignores
            // clicks other than the left one.
            if (IsActive() && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        /// <summary>
        /// Changing minValue or maxValue does not re-clamp value here, unlike Unity's slider, which
        /// also offers whole-number stepping that this stub lacks.
        /// </summary>
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float current;
        private float sizeValue = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float size
        {
            get { return sizeValue; }
            set { sizeValue = Mathf.Clamp01(value); }
        }

        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    /// <summary>
    /// Scroll position 0..1 per axis (vertical 1 = top), kept in step with its scrollbars; a drag
    /// moves it by the pointer delta over the screen size.
    /// </summary>
    public class ScrollRect : UIBehaviour, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        /// <summary>
        /// The position is only stored and content is never moved, while Unity derives the position
        /// from where content sits within its viewport.
        /// </summary>
        private Vector2 position = new Vector2(0, 1);

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public Scrollbar horizontalScrollbar;
        public Scrollbar verticalScrollbar;

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v.x == position.x && v.y == position.y)
                {
                    return;
                }
                position = v;
                if (horizontalScrollbar != null)
                {
                    horizontalScrollbar.value = v.x;
                }
                if (verticalScrollbar != null)
                {
                    verticalScrollbar.value = v.y;
                }
                onValueChanged.Invoke(v);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return position.x; }
            set { normalizedPosition = new Vector2(value, position.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return position.y; }
            set { normalizedPosition = new Vector2(position.x, value); }
        }

        void Start()
        {
            if (horizontalScrollbar != null)
            {
                horizontalScrollbar.value = position.x;
                horizontalScrollbar.onValueChanged.AddListener(v => horizontalNormalizedPosition = v);
            }
            if (verticalScrollbar != null)
            {
                verticalScrollbar.value = position.y;
                verticalScrollbar.onValueChanged.AddListener(v => verticalNormalizedPosition = v);
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 d = eventData.delta;
            normalizedPosition = position - new Vector2(horizontal ? d.x / Screen.width : 0, vertical ? d.y / Screen.height : 0);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>The selected option, kept within the options; a change invokes onValueChanged.</summary>
        public int value
        {
            get { return current; }
            set
            {
                // With no options, this sets the value to 0 and may fire onValueChanged, whereas
                // Unity leaves the value alone when the list is empty.
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public void AddOptions(List<string> names)
        {
            foreach (string n in names)
            {
                options.Add(new OptionData(n));
            }
        }
    }
}
