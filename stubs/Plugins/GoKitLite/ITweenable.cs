// Stand-in for the Prime31 GoKitLite plug-in: not its code.

namespace Prime31.GoKitLite
{
    /// <summary>
    /// A value that a property tween drives. prepareForUse is called once when the tween begins
    /// (after its delay), tick on every frame with the eased progress (0 at the start, 1 at the end;
    /// Back and Elastic eases go beyond that range).
    /// </summary>
    public interface ITweenable
    {
        void prepareForUse();

        void tick(float easedTime);
    }
}
