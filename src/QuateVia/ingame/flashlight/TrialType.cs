namespace QuateVia.ingame.flashlight
{
	/**
	 * Give two similar sets of animals, one on the left, one on the right.
	 * The instruction sound will then say something about a current animal in the middle and ask to compare:
	 * It's a wolf, are there more of that animal on the left set or right set?
	 * This will be a dialog based trial else it will be a image selection
	 */
	public enum TrialType
	{
		/// <summary>
		/// Dialog is zero and so the default.
		/// </summary>
		Dialog, ImageSelection
	}
}
