
/*
 * Keeps a serialized CoinBonus in step with the bar by repositioning the coin against MaxValue.
 * This happens whenever the current value really changes or the bonus limit is set.
 */
namespace QuateVia.ingame.scorebar
{
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class BaseCoinBar : BaseScoreBar
    {
        [SerializeField]
        protected CoinBonus coinBonus;

        public override int CurrentValue
        {
            get
            {
                return base.CurrentValue;
            }
            set
            {
                // Assigning the same value skips both the base update and the repositioning.
                if (value != CurrentValue)
                {
                    base.CurrentValue = value;
                    coinBonus.PositionCoin(MaxValue);
                }
            }
        }

        public int BonusLimit
        {
            get
            {
                return coinBonus.BonusLimit;
            }
            set
            {
                // The coin is repositioned on every assignment, even when the limit is unchanged.
                coinBonus.BonusLimit = value;
                coinBonus.PositionCoin(MaxValue);
            }
        }
    }
}
