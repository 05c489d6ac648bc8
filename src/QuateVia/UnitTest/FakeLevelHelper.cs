/*
 * Builds throwaway word trials for tests from a seeded random, so one seed always yields the same
 * trial.
 */
using System.Text;
using QuateVia.adaptation;

namespace QuateVia.UnitTest
{
	public class FakeLevelHelper
	{
		private System.Random random;
		private const string _chars = "abcdefghijklmnopqrstuvwxyzåäö";

		public FakeLevelHelper(int seed = 0)
		{
			random = new System.Random(seed);
		}

		public Trial CreateFakeTrial()
		{
			Trial trial = new Trial();
			trial.ItemCase = ItemCase.LowerCase;
			trial.contentType = ContentType.Words;
			string itemName = GetRandomItemName();
			TrialItem ti = new TrialItem(itemName, itemName, null);
			ti.isTarget = true;
			trial.AddItem(ti);
			// Five distractors follow the single target, giving six items; names may repeat.
			for(int i = 0; i < 5; ++i)
			{
				itemName = GetRandomItemName();
				trial.AddItem(new TrialItem(itemName, itemName, null));
			}
			return trial;
		}

		private string GetRandomItemName()
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < 6; ++i)
			{
				// Next's upper bound is exclusive, so any index of the 29 letters can be picked.
				sb.Append(_chars[random.Next(0, _chars.Length)]);
			}
			return sb.ToString();
		}
	}
}
