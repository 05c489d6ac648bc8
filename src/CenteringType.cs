/// <summary>
/// Centering axes; BOTH equals VERTICAL and HORIZONTAL combined as bits.
/// </summary>
public enum CenteringType {
    NONE = 0,
    VERTICAL = 1,
    HORIZONTAL = 2,
    BOTH = 3
}
