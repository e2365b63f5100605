// Stand-in for Unity's UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI): events
// that can be invoked, and UI components that hold their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { _calls.Add(call); }
        public void RemoveListener(UnityAction call) { _calls.Remove(call); }
        public void Invoke() { foreach (UnityAction a in _calls.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        /// <summary>Raises a pointer event on this trigger, as the event system would.</summary>
        public void Raise(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color m_Color = Color.white;
        public Material m_Material;
        public bool m_RaycastTarget = true;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled }
        public Sprite sprite;
        public Type type;
        /// <summary>
        /// This leaves the RectTransform as it is here, where Unity's Image sets its size to the
        /// sprite's pixel size.
        /// </summary>
        public override void SetNativeSize() { }
    }

    public class Text : MaskableGraphic
    {
        public string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
    }

    public class Selectable : MonoBehaviour
    {
        public bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class Scrollbar : Selectable
    {
        public float size = 0.2f;
    }

    public class ScrollRect : MonoBehaviour
    {
        public float elasticity = 0.1f;
        /// <summary>
        /// These are plain fields here, so setting a normalized position moves no content, where
        /// Unity's ScrollRect scrolls its content to match.
        /// </summary>
        public float horizontalNormalizedPosition, verticalNormalizedPosition;
    }
}
