using UnityEngine;

/// <summary>
/// Components providing methods that allow the robot runner to target moments in wisps
/// where player input for consuming the word is expected
/// </summary>
public interface ITextClickingModule {

    /// <summary>
    /// Returns true if the clickable is clicked, returns posData if the clickable is a compound one and is pointed
    /// at an end of a substring: otherwise posData == Vector3.zero. Returns false if clickable isn't currently
    /// present
    /// </summary>
    bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos);

    /// <summary>
    /// requests WispController instance to present desired target
    /// </summary>
    WispTarget GetWispTarget();
}
