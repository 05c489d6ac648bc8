/*
 * Lists level selector presentations, from a plain list to an adventure map.
 */
namespace QuateVia.game
{
    public enum LevelSelectorType
    {
        LIST,
        MAP,
        STARS,
        DESK,
        ADVENTURE_MAP
    }
}
