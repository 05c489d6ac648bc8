/*
 * Player data that can serialize itself and save bytes to disk.
 */
using QuateVia.player;

internal interface ISaveablePlayerData {
    void SaveToDisk(byte[] data);
    Player GetPlayer();
    byte[] Serialize();
}
