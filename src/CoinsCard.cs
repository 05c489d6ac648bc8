/*
 * Grants a random coin amount when used, shaped by an animation curve and passed through the
 * shop's low-price conversion before being added to the player.
 */
using UnityEngine;
using QuateVia.player;

public class CoinsCard : InventoryCardBehaviour {

	public AnimationCurve distributionCurve;

	public int minCoins = 5;
	public int maxCoins = 100;

	public override bool CanUse() {
		return true;
	}

	public override bool Use() {
		float dist = UnityEngine.Random.value;
		float curveDist = distributionCurve.Evaluate (dist);

		// A uniform sample is mapped through the curve; for example, a curve value of 0.5 with the
		// defaults gives 5 + 0.5 × 95 = 52.5, truncated to 52.
		int coin = (int)(minCoins + curveDist * (maxCoins - minCoins));

		int newCoins = ShopContents.ConvertCardPrice (coin, null, CardPriceCategory.LOW);

		PlayerHandler.CurrentPlayer.progress.ChangeCoinCount( newCoins );

		return true;
	}
}
