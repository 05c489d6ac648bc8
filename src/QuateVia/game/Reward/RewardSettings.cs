/*
 * Level reward options: by default there is no reward, the coin multiplier is 1, and a constant
 * award is five coins.
 */
namespace QuateVia.game.Reward
{
	public class RewardSettings
	{
		public bool hideLevelSummaryPercent;

		public RewardType defaultReward = RewardType.None;

		public float rewardCoinMultiplier = 1f;

		public int constantCoinsRewardAmount = 5;

		public bool showFireworksReward { get; internal set; }

		public LevelSummaryType levelSummary { get; internal set; }

		public bool hideLevelSummaryDetails { get; internal set; }
	}
}
