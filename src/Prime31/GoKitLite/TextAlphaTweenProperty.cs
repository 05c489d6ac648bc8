/*
 * A tween property that drives a GameObject's text alpha through getter and setter delegates taken
 * from the target.
 */
using UnityEngine;
using System;

namespace Prime31.GoKitLite
{
	public class TextAlphaTweenProperty : ITweenable
	{
		Action<float> _setter;
		Func<float> _getter;
		bool _isRelative;
		float _targetValue;
		float _startValue;
		float _diffValue;
		
		
		public TextAlphaTweenProperty( GameObject target, float endValue, bool isRelative = false )
		{
			_setter = target.GetTextAlphaSetter();
			_getter = target.GetTextAlphaGetter();
			_targetValue = endValue;
			_isRelative = isRelative;
		}
		
		/// <summary>
		/// Must run before tick. It captures the current alpha; in relative mode endValue is an
		/// offset, so a start of 0.2 with a relative value of 0.5 ends at 0.7.
		/// </summary>
		public void prepareForUse()
		{
			_startValue = _getter();

			if( _isRelative )
				_diffValue = _targetValue;
			else
				_diffValue = _targetValue - _startValue;
		}
		
		public void tick( float easedTime )
		{
			_setter( _startValue + _diffValue * easedTime );
		}
	
	}
}
