// Stand-in for the Prime31 GoKitLite plug-in: not its code.

namespace Prime31.GoKitLite
{
    /// <summary>
    /// Tweens a float property or field, found by name, to endValue (or by endValue when relative).
    /// The target is an object, or a Type for a static member.
    /// </summary>
    public class FloatTweenProperty : ITweenable
    {
        readonly MemberAccessor _member;
        readonly float _endValue;
        readonly bool _isRelative;
        float _startValue;
        float _diffValue;

        public FloatTweenProperty(object target, string propertyName, float endValue, bool isRelative = false)
        {
            _member = new MemberAccessor(target, propertyName);
            _endValue = endValue;
            _isRelative = isRelative;
        }

        public void prepareForUse()
        {
            _startValue = (float)_member.Get();
            _diffValue = _isRelative ? _endValue : _endValue - _startValue;
        }

        public void tick(float easedTime)
        {
            _member.Set(_startValue + _diffValue * easedTime);
        }
    }
}
