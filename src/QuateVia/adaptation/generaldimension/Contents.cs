using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;

namespace QuateVia.adaptation.generaldimension
{
	/// <summary>
	/// Base for one content dimension (letters, syllables, words). It supplies trials and tracks
	/// how well its items are known.
	/// </summary>
	public abstract class Contents
	{
		public abstract Trial GetNextTrial();
		public abstract float GetPercentageKnown();
		public abstract ContentType GetContentType();

		/// <summary>
		/// Update the knowledge of these content item based on the trial result
		/// </summary>
		/// <param name="trialResult"></param>
		/// <param name="itemCount"></param>
		/// <param name="repeatCount"></param>
		public abstract void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount);

		/// <summary>
		/// Records one selection with its knowledge change, along with the correct and wrong
		/// answers that were on screen at the time.
		/// </summary>
		public abstract void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible);

		/// <summary>
		/// Print the state of these contents
		/// </summary>
		/// <returns></returns>
		public abstract string PrintState();

		public abstract float GetCorrectPercentage();
		public abstract float GetCorrectPercentageWeighed();
		public abstract bool ContainsItem(string item);

		/// <summary>
		/// Get the name of dimension.
		/// </summary>
		/// <returns>The name.</returns>
		public abstract string GetName();

		/// <summary>
		/// Gets the reached dimension index.
		/// </summary>
		/// <returns>The reached dimension index.</returns>
		public abstract int GetReachedDimensionIndex();
	}
}
