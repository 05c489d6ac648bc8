// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// Tweens a Color property or field, found by name, to endValue; with isFrom, from endValue
    /// back to the value the member had when the tween began.
    /// </summary>
    public class ColorTweenProperty : ITweenable
    {
        readonly MemberAccessor _member;
        readonly Color _endValue;
        readonly bool _isFrom;
        Color _startValue;
        Color _targetValue;

        public ColorTweenProperty(object target, string propertyName, Color endValue, bool isFrom = false)
        {
            _member = new MemberAccessor(target, propertyName);
            _endValue = endValue;
            _isFrom = isFrom;
        }

        public void prepareForUse()
        {
            Color current = (Color)_member.Get();
            _startValue = _isFrom ? _endValue : current;
            _targetValue = _isFrom ? current : _endValue;
        }

        public void tick(float easedTime)
        {
            _member.Set(TweenMath.Lerp(_startValue, _targetValue, easedTime));
        }
    }
}
