// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// Tweens a Vector2 property or field, found by name, to endValue (or by endValue when relative).
    /// </summary>
    public class Vector2TweenProperty : ITweenable
    {
        readonly MemberAccessor _member;
        readonly Vector2 _endValue;
        readonly bool _isRelative;
        Vector2 _startValue;
        Vector2 _diffValue;

        public Vector2TweenProperty(object target, string propertyName, Vector2 endValue, bool isRelative = false)
        {
            _member = new MemberAccessor(target, propertyName);
            _endValue = endValue;
            _isRelative = isRelative;
        }

        public void prepareForUse()
        {
            _startValue = (Vector2)_member.Get();
            _diffValue = _endValue;
            if (!_isRelative)
            {
                _diffValue.x -= _startValue.x;
                _diffValue.y -= _startValue.y;
            }
        }

        public void tick(float easedTime)
        {
            Vector2 value = _startValue;
            value.x += _diffValue.x * easedTime;
            value.y += _diffValue.y * easedTime;
            _member.Set(value);
        }
    }
}
