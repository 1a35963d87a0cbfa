// Stand-in for UnityEngine.EventSystems (Unity UI package, not available here): the EventSystem keeps the
// selected object; `current` is the last EventSystem that is enabled in an active object. No input routing.
using System.Linq;

namespace UnityEngine.EventSystems {
    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class EventSystem : UIBehaviour {
        [System.NonSerialized] GameObject m_selected;
        public bool sendNavigationEvents = true;
        public static EventSystem current {
            get { return Engine.components.OfType<EventSystem>().LastOrDefault(e => !e.destroyed && e.isActiveAndEnabled); }
        }
        public GameObject currentSelectedGameObject { get { return m_selected ? m_selected : null; } }
        public void SetSelectedGameObject(GameObject selected) {
            if (selected == m_selected) return;
            GameObject previous = m_selected;
            m_selected = selected;
            if (previous) foreach (IDeselectHandler h in previous.GetComponents<IDeselectHandler>()) h.OnDeselect(new BaseEventData(this));
            if (selected) foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>()) h.OnSelect(new BaseEventData(this));
        }
    }
}
