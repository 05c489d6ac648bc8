/// <summary>
/// Four swipe directions plus DIAGONAL, which takes the default value 0.
/// </summary>
public enum SwipeDirection {
	DIAGONAL,
	UP,
	DOWN,
	LEFT,
	RIGHT
}
