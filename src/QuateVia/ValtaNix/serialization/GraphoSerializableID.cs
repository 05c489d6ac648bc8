/*
 * Byte IDs that serializable game data types report about themselves; 5 has no name, so the values
 * are not contiguous.
 */
namespace QuateVia.ValtaNix.serialization
{
    public enum GraphoSerializableID : byte
    {
        PlayerInventory = 1,
        ShopInventoryProgress = 2,
        Player = 3,
        PlayerProgress = 4,
        
        AnalysisData = 6,
        AvatarSettings = 7,
        PlayedLevels = 8,
        StickerBook = 9,
        PlayerGroup = 10,
        PlayerProgressOverview = 11,
        PlayerAlerts = 12,
        AdventureState = 13,
    }
    
}
