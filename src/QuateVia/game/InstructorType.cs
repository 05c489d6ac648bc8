/*
 * Instructor kinds; SoundOnly is fixed at zero, the default value.
 */
namespace QuateVia.game
{
	public enum InstructorType
	{
		SoundOnly = 0,
		Default,
		Pelican,
		Starling
	}
}
