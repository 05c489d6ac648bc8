/*
 * Holds one sticker's ID, price and sprite name, and round-trips them through a pipe-separated
 * text form.
 */
namespace QuateVia.game
{
    public struct StickerInfo
    {
        public int stickerID;
        public int price;
        public string spriteName;

        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}", stickerID, price, spriteName);
        }

        /// <summary>
        /// Expects the order ToString writes, so "5|20|star" gives ID 5, price 20, sprite star;
        /// fewer than three parts throws.
        /// </summary>
        public static StickerInfo Parse(string text)
        {
            string[] split = text.Split('|');
            StickerInfo info = new StickerInfo();
            int index = 0;
            info.stickerID = int.Parse(split[index++]);
            info.price = int.Parse(split[index++]);
            info.spriteName = split[index++];
            return info;
        }
    }
}
