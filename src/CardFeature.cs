/*
 * Bit flags describing what a card unlocks or how it behaves, combinable with bitwise OR.
 */
using System;

[Flags]
public enum CardFeature : int {
    AvatarColorUnlock = 1 << 0,
    AvatarScaler = 1 << 1,
    AvatarHair = 1 << 2,
    AvatarClothing = 1 << 3,
    AvatarClothingHead = 1 << 4,
    AvatarClothingTorso = 1 << 5,
    AvatarClothingHands = 1 << 6,
    AvatarClothingLegs = 1 << 7,
    AvatarClothingFeet = 1 << 8,
    AvatarWearableItem = 1 << 9,
    CosmeticFluff = 1 << 10,
	PossibleReward = 1 << 11,
	MapExtra = 1 << 12,
	NotForSale = 1 << 15,
    Colorable = 1 << 16,
    /// <summary>
    /// ALL is ~0, so it sets every bit, including bits that no named flag uses.
    /// </summary>
    ALL = ~0,
}
