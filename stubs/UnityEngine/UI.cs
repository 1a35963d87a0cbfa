// Stand-in for UnityEngine.UI (Unity UI package, not available here) and UnityEngine.CanvasGroup: the UI
// components keep their values (nothing is drawn); Button and Slider call their listeners as Unity's do.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
    public sealed class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI {
    public abstract class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_fill; } set { m_fill = Mathf.Clamp01(value); } }
        float m_fill = 1f;
    }

    public class Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler {
        public bool interactable { get; set; } = true;
        public virtual void Select() { if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject); }
        // Unity only changes the drawn state (highlight) here; nothing is drawn.
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    /// <summary>
    /// Unity's Button invokes onClick when clicked or submitted through the event system; this stub
    /// handles neither event.
    /// </summary>
    public class Button : Selectable {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float m_min = 0f, m_max = 1f, m_value;
        bool m_whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float maxValue { get { return m_max; } set { m_max = value; Set(m_value); } }
        public bool wholeNumbers { get { return m_whole; } set { m_whole = value; Set(m_value); } }
        public float value { get { return m_value; } set { Set(value); } }
        void Set(float v) {
            v = Mathf.Clamp(v, m_min, m_max);
            if (m_whole) v = Mathf.RoundToInt(v);
            if (v == m_value) return;
            m_value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable {
        float m_value;
        /// <summary>
        /// Unity's Scrollbar raises onValueChanged when its value changes; this stub has no such
        /// event.
        /// </summary>
        public float value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }
    }
}
