// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
