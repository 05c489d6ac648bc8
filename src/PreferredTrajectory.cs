/// <summary>
/// Preferred arc for a trajectory: high is 0, low is 1.
/// </summary>
public enum PreferredTrajectory{
    HIGH = 0,
    LOW = 1
}
