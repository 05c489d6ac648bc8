// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
