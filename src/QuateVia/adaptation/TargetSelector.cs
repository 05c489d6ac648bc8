/*
 * Picks a random target from a list while avoiding a third pick in a row of the same target,
 * compared by a string key. The class keeps a short history of recent target keys, shared by
 * GetTarget and FeedTarget, so targets chosen elsewhere also count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation {
	/// <summary>
	/// Attemts to get a better target distribution in an adaptation
	/// </summary>
	public class TargetSelector {
		/// <summary>
		/// Holds at most three keys; the repeat check reads only the last two.
		/// </summary>
		readonly IList<string> previousTrialTargets = new List<string>();

		public virtual T GetTarget<T>(IList<T> instances, System.Random rand) {
			return GetTargetInternal(instances, rand, (target) => target.ToString());
		}

		public virtual T GetTarget<T>(IList<T> instances, System.Random rand, GetTargetStringMethod<T> getTargetString) {
			return GetTargetInternal(instances, rand, getTargetString);
		}

		public virtual TrialItem GetTarget(IList<TrialItem> instances, System.Random rand) {
			return GetTargetInternal(instances, rand, (target) => target.name);
		}

		/// <summary>
		/// An empty list gives default(T) and a one-element list gives its element; neither case is
		/// added to the history.
		/// </summary>
		private T GetTargetInternal<T>(IList<T> instances, System.Random rand, GetTargetStringMethod<T> getTargetString) {
			if (instances.Count <= 0) {
				return default(T);
			} else if (instances.Count <= 1) {
				return instances[0];
			}

			T target = instances[rand.Next(instances.Count)];
			// Redraws up to 100 times while the candidate's key matches both of the last two keys,
			// ignoring case: with history "cat","cat", a "cat" candidate counts 3 and is redrawn,
			// while "dog" counts 1 and is kept. After 100 redraws the last candidate is kept.
			if (previousTrialTargets.Count > 1) {
				bool simCount = true;
				for (int i = 0; (simCount && i < 100); i++) {
					target = instances[rand.Next(instances.Count)];
					simCount = false;
					int count = 1;
					for (int j = previousTrialTargets.Count - 2; j < previousTrialTargets.Count; j++) {
						if (previousTrialTargets[j].EqualsIgnoreCase(getTargetString(target)))
							count++;
					}
					if (count > 2)
						simCount = true;
				}
			}

			// Trimming to two before adding caps the history at three entries.
			TrimHistory();
			previousTrialTargets.Add(getTargetString(target));
			return target;
		}

		private void TrimHistory() {
			while (previousTrialTargets.Count > 2) {
				previousTrialTargets.RemoveAt(0);
			}
		}

		/// <summary>
		/// Records a target chosen outside this class, so the next GetTarget call avoids repeating
		/// it.
		/// </summary>
		public void FeedTarget(string target) {
			TrimHistory();
			previousTrialTargets.Add(target);
		}

		public void FeedTarget<T>(T target) {
			FeedTarget(target.ToString());
		}

		public void FeedTarget(TrialItem target) {
			FeedTarget(target.name);
		}

		public delegate string GetTargetStringMethod<T>(T target);
	}
}
