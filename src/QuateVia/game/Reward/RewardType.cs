/*
 * Reward kinds; GameDefault comes before None, so zero means the game default.
 */
namespace QuateVia.game.Reward
{
	public enum RewardType
	{
		GameDefault,
		None,
		Story,
		Coins,
		CollectCoins,
		StickerBook,
		ConstantCoins
	}
}
