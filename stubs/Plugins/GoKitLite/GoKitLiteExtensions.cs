// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>Shortcuts on Transform for the engine's tweens.</summary>
    public static class GoKitLiteExtensions
    {
        public static GoKitLite.Tween goScaleTo(this Transform self, float duration, Vector3 targetScale, bool isRelative = false)
        {
            return GoKitLite.instance.scaleTo(self, duration, targetScale, isRelative);
        }
    }
}
