/*
 * Chooses the first quest whose filter is null or empty, or returns null if no quest qualifies.
 */
using System.Collections.Generic;
using QuateVia.adventuremap;

public class QuestChooser {
	public virtual QuestAsset ChooseQuest(List<QuestAsset> potentialQuests) {
		foreach (QuestAsset quest in potentialQuests) {
			if (quest.filter != null && quest.filter.Length > 0) {
				continue;
			}

			return quest;
		}
		
		return null;
	}
}
