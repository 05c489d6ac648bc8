/// <summary>
/// Declares animation direction signs (forward 1, backward -1) and five animation kinds.
/// </summary>
public enum FourierDirection {
  Forward = 1,
  Backward = -1,
}

public enum AnimationType
{
  PULSE, FADE, PICTURES, BRIGHT, BLINK
}
