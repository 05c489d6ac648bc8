/*
 * Enumerates map node kinds with fixed integer values; DummyNode takes -1, below EmptyNode's zero.
 */
namespace QuateVia.adventuremap
{
	public enum NodeType
	{
		DummyNode = -1,
		EmptyNode = 0,
		RandomNode = 1,
		LevelNode = 2,
		PortalNode = 3,
		ShopNode = 4,
		StickerBookNode = 5,
		TreasureNode = 6,
		FluffNode = 7,
		PetSurpriseNode = 8,
		Collectible = 9,
		JukeboxNode = 10,
	}
}
