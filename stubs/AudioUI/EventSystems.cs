// Stand-in for the Unity engine (not the engine): UnityEngine.EventSystems (EventSystem selection, event data, handler interfaces).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract partial class UIBehaviour : MonoBehaviour { }

    public partial class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped in this stub; Unity's BaseEventData keeps it for
        /// members such as currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
    }

    public partial class EventSystem : UIBehaviour
    {
        static EventSystem cur;
        public static EventSystem current
        {
            // On first read this stub searches for the first EventSystem and caches it, whereas
            // Unity does not search and instead sets current when an EventSystem becomes enabled.
            get { if (cur == null) cur = FindFirstObjectByType<EventSystem>(); return cur; }
            set => cur = value;
        }

        [System.NonSerialized] GameObject selected;
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Deselect goes to the old object's live handlers, then select to the new one's.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (selected == this.selected) return;
            alreadySelecting = true;
            try
            {
                if (this.selected != null)
                    foreach (var b in Live(this.selected)) if (b is IDeselectHandler h) h.OnDeselect(pointer);
                this.selected = selected;
                if (selected != null)
                    foreach (var b in Live(selected)) if (b is ISelectHandler h) h.OnSelect(pointer);
            }
            finally { alreadySelecting = false; }
        }

        static System.Collections.Generic.IEnumerable<MonoBehaviour> Live(GameObject go)
        {
            if (!go.activeInHierarchy) yield break;
            foreach (var b in go.GetComponents<MonoBehaviour>()) if (b != null && b.enabled) yield return b;
        }
    }
}
