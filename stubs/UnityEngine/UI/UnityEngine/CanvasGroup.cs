// Stand-in for the Unity engine: not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// Groups the UI below it: alpha, whether its selectables are interactable and whether its
    /// graphics block raycasts. Selectable and the raycasters read these settings up the hierarchy.
    /// </summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return blocksRaycasts;
        }
    }
}
