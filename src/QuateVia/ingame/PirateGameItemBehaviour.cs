/*
 * Handles the pirate game's response to balloon clicks and the disabling of balloon items. When a
 * balloon holding an item is clicked, the pirate captain's Fail trigger fires for a target and
 * Succeed fires otherwise, and subscribers get the balloon and that flag. Disabling a balloon
 * stops clicks, fades its text and detaches it from the trial parent.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    public class PirateGameItemBehaviour : BaseItemBehaviour
    {
        /// <summary>
        /// Trigger names are hashed once and shared by all instances.
        /// </summary>
        private static readonly int PIRATE_FAIL_TRIGGER_ID      = Animator.StringToHash("Fail");
        private static readonly int PIRATE_SUCCEED_TRIGGER_ID   = Animator.StringToHash("Succeed");

        public delegate void BalloonClickedHandler(HotAirBalloon balloon, bool wasCorrect);
        public event        BalloonClickedHandler BalloonClickedListeners;

        private PirateGame m_pirateGameModule;
        private Animator m_pirateCaptainAnimator;

        protected override void Awake()
        {
            base.Awake();
            // Needs baseModule to be a PirateGame, or the next line fails.
            m_pirateGameModule = baseModule as PirateGame;
            m_pirateCaptainAnimator = m_pirateGameModule.pirateCaptain.GetComponentInChildren<Animator>();
        }

        internal override void ItemClicked(game.BaseEvent e)
        {
            base.ItemClicked(e);

            var obj = e.sender;
            var balloon = obj.GetComponent<HotAirBalloon>();

            // Balloons without an item, such as placeholder ones, cause no reaction.
            if (balloon != null && balloon.Item != null)
            {
                bool wasCorrect = balloon.Item.isTarget;
                m_pirateCaptainAnimator.SetTrigger(wasCorrect ? PIRATE_FAIL_TRIGGER_ID : PIRATE_SUCCEED_TRIGGER_ID);

                if (BalloonClickedListeners != null)
                {
                    BalloonClickedListeners(balloon, wasCorrect);
                }
            }
        }

        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0)
        {
            GameObject obj = itemObject.gameObject;
            // Clicks are blocked both in the item behaviour and on the object itself.
            SetCanClickItem(itemObject, false);
            obj.SetClickable(false);

            HotAirBalloon balloon = itemObject.GetComponent<HotAirBalloon>();
            balloon.FadeText(true, 0.5f, 0.0f);

            baseModule.trialItemFactory.SetTrialItemParent(balloon.transform, false, true);
        }
    }
}
