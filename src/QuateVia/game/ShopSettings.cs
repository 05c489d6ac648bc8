/*
 * Shop configuration. The internal constructor sets Dynamic progress, a price multiplier of 1 and
 * a dynamic limit of 0.5, so only this assembly can create instances.
 */
namespace QuateVia.game
{
	public class ShopSettings
	{
		public enum ProgressType
		{
			PassedLevelsPercentage = 0,
			Dynamic = 1,
			PassedLevelCountPercentage = 2,
			RandomAndFull = 3
		}

		public enum ShopPriceType
		{
			Fixed = 0,
			Adaptive = 1,
			WordsRead = 2
		}

		public enum ShopSystemType
		{
			AppearingShopkeeper = 0,
			MultipleShops = 1
		}

		/// <summary>
		/// This field initializer runs before the constructor body, so MultipleShops stays the
		/// default system.
		/// </summary>
		public ShopSystemType shopSystem = ShopSystemType.MultipleShops;

		public ProgressType progressType;

		public bool showLockedItems;

		public float passedLevelsTarget;

		public ShopPriceType priceSystem;

		public float dynamicLimit { get; internal set; }

		public float shopPriceMultiplier { get; internal set; }

		internal ShopSettings()
		{
			progressType = ProgressType.Dynamic;
			shopPriceMultiplier = 1f;
			dynamicLimit = 0.5f;
		}
	}
}
