// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// Tweens a Vector3 property or field, found by name, to endValue (or by endValue when relative).
    /// </summary>
    public class Vector3TweenProperty : ITweenable
    {
        readonly MemberAccessor _member;
        readonly Vector3 _endValue;
        readonly bool _isRelative;
        Vector3 _startValue;
        Vector3 _diffValue;

        public Vector3TweenProperty(object target, string propertyName, Vector3 endValue, bool isRelative = false)
        {
            _member = new MemberAccessor(target, propertyName);
            _endValue = endValue;
            _isRelative = isRelative;
        }

        public void prepareForUse()
        {
            _startValue = (Vector3)_member.Get();
            _diffValue = TweenMath.Diff(_startValue, _endValue, _isRelative);
        }

        public void tick(float easedTime)
        {
            _member.Set(TweenMath.Step(_startValue, _diffValue, easedTime));
        }
    }
}
