/*
 * Card that queues its sticker ID as pending in the player's sticker book and writes the book back
 * to progress.
 */
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

public class StickerCard : InventoryCardBehaviour
{
    public  StickerInfo stickerInfo;

    /// <summary>
    /// Overrides the inherited inventory category, so this card reports USE_ON_ACQUIRE.
    /// </summary>
    public override CardCategory GetCategory ()
    {
        return CardCategory.USE_ON_ACQUIRE;
    }

    public override bool CanUse()
    {
        return true;
    }

    public override bool Use()
    {
        StickerBook sb = PlayerHandler.CurrentPlayer.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null);
        // With no stored book, a new one is created, so the first sticker starts it.
        if (sb == null)
        {
            sb = new StickerBook();
        }

        sb.PendingStickers.Add(stickerInfo.stickerID);

        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.stickerBook, sb);

        return true;
    }
}
