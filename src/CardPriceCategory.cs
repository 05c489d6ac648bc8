/// <summary>
/// Card price tiers, with values spaced from 5 to 40.
/// </summary>
public enum CardPriceCategory{
    NONE = 0,
    TRASH = 5,
    LOW = 10,
    NORMAL = 20,
    COOL = 30,
    SUPERCOOL = 40
}
