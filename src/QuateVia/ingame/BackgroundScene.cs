/*
 * Background scene flags; each is a power of two, so scenes combine.
 */
using System;

namespace QuateVia.ingame
{
	[Flags]
	public enum BackgroundScene
	{
		None = 0,
		Farm = 1,
		Park = 2,
		Boat = 4,
		FarmNight = 8,
		ParkNight = 16,
		Mountains = 32
	}
}
