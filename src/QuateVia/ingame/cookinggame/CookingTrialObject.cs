using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.cookinggame
{
    /// <summary>
    /// UI object for cooking game items.
    /// </summary>
    public class CookingTrialObject : TrialObject
    {
        /// <summary>
        /// Additional icon.
        /// </summary>
        [SerializeField]
        private Image icon;

        /// <summary>
        /// Toggle component.
        /// </summary>
        public Toggle toggle;

        /// <summary>
        /// Does this object have an icon?
        /// </summary>
        public bool HasIcon => icon.sprite != null;

        /// <summary>
        /// Is the icon visible?
        /// </summary>
        public bool IconEnabled
        {
            get => icon.enabled;
            set => icon.enabled = value;
        }

        /// <summary>
        /// Recipe item attached to this object. Only relevant to recipe items.
        /// </summary>
        public CookingGameAdaptation.RecipeItem RecipeItem { get; set; }

        /// <summary>
        /// Is this ingredient selected by the player?
        /// </summary>
        public bool IsSelected => toggle.isOn;
        
        /// <summary>
        /// Base Awake runs first; the toggle is then looked up on this object only when none was
        /// assigned in the inspector.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (toggle == null)
                toggle = GetComponent<Toggle>();
        }

        /// <summary>
        /// Set the icon's sprite.
        /// </summary>
        public void SetIcon(Sprite sprite)
        {
            icon.sprite = sprite;
            // Hides the icon for a null sprite so an empty Image is never drawn.
            IconEnabled = sprite != null;
        }

        /// <summary>
        /// Set the icon's sprite from resource.
        /// </summary>
        public void SetIcon(string resource)
        {
            // Stays null for a null or empty resource name, which clears and hides the icon.
            Sprite sprite = null;
            if (!string.IsNullOrEmpty(resource))
                sprite = ResourceList.Instance.GetSprite(resource);
            icon.sprite = sprite;
            // A resource that cannot be found also leaves the icon hidden.
            IconEnabled = sprite != null;
        }

        /// <summary>
        /// Get the icon's sprite.
        /// </summary>
        public Sprite GetIcon() => icon.sprite;
    }
}
