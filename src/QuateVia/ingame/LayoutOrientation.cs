/*
 * Serializable layout orientation, where zero, the default, is AUTOMATIC.
 */
using System;

namespace QuateVia.ingame
{
	[Serializable]
	public enum LayoutOrientation
	{
		AUTOMATIC = 0,
		HORIZONTAL = 1,
		VERTICAL = 2
	}
}
