using QuateVia.avatar.items;
using UnityEngine;

namespace QuateVia.ingame.cookinggame
{
    /// <summary>
    /// Data object for cooking tools that the player can select.
    /// </summary>
    [System.Serializable]
    public class CookingTool
    {
        /// <summary>
        /// Matched case-insensitively by CookingTools.Get, so two tools differing only in case
        /// cannot both be reached.
        /// </summary>
        public string id;

        public Sprite buttonSprite;

        public WearableItem wearableItem;

        public AudioClip audio;
    }
}
