/*
 * Disables a trial item by first blocking clicks, then marking it DISABLED, then fading and
 * resetting it through the base module (0.6 s fade and no delay by default).
 */
using UnityEngine;

namespace QuateVia.ingame.soundassembly
{
    public class SoundAssemblyItemBehaviour : BaseItemBehaviour
    {
        #region Protected methods

        /// <summary>
        /// Clicks are turned off before the fade starts, so an item cannot be clicked again while
        /// it fades.
        /// </summary>
        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0f)
        {
            SetCanClickItem(itemObject, false);
            itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, fadeTime, delay);
        }

        #endregion
    }
}
