using System;

/// <summary>
/// Flags: each value is a single bit so categories combine with |. New values must be unused powers
/// of two.
/// </summary>
[Flags]
public enum CardCategory {
	NONE = 0,
	MAP = 1,							// item occurs on map
	INGAME = 2,                			// item occurs in trials
	USE_ON_ACQUIRE = 4,         		// item auto activates on acquired
	INVENTORY = 8,             			// item occurs in inventory
	WEARABLE = 16,						// item appearance on the avatar can be changed
	PETS = 32,							// item is a pet
	OUTFITS = 64,
	FACES = 128,
	KnowledgeCards = 256,
	ALL = ~0,
}
