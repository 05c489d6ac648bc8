// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
