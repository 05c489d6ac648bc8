/*
 * Callback type that takes one Unity Vector3 value and returns nothing.
 */
using UnityEngine;

namespace QuateVia
{
	public delegate void Vector3Delegate(Vector3 value);
}
