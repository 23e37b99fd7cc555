// Stand-in for Unity's event system (UnityEngine.EventSystems), written for this project's build and tests.
namespace UnityEngine.EventSystems;

public class EventSystem : Behaviour
{
    public static EventSystem current { get; set; }
    public GameObject currentSelectedGameObject { get; private set; }
    /// <summary>
    /// Only stores the object; Unity also sends deselect and select events to the old and new
    /// selection.
    /// </summary>
    public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

    void OnEnable()
    {
        if (current == null) current = this;
    }
}

public class BaseEventData
{
    public BaseEventData(EventSystem eventSystem) { }
}

public class PointerEventData : BaseEventData
{
    public Vector2 delta, position;
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
}

public interface IEventSystemHandler { }
public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
