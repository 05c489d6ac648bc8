// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The base of the UI components. The engine calls the message methods by name (Awake, OnEnable,
    /// Start, OnDisable, OnDestroy); they are virtual so that UI components and the game's own
    /// subclasses can extend them.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour()
        {
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>True while the component is enabled and its object active in the hierarchy.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        /// <summary>Called by the engine when the RectTransform's size changes.</summary>
        protected virtual void OnRectTransformDimensionsChange()
        {
        }
    }
}
