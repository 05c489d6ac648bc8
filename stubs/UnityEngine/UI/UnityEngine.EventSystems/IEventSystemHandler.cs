// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    /// <summary>The base of the interfaces that ExecuteEvents calls.</summary>
    public interface IEventSystemHandler
    {
    }
}
