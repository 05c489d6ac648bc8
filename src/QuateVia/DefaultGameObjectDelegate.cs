/*
 * Callback type that receives one Unity GameObject and returns nothing.
 */
using UnityEngine;

namespace QuateVia
{
	public delegate void DefaultGameObjectDelegate(GameObject gameObject);
}
