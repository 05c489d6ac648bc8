/*
 * Prepares a word-forming trial and later recovers the order of its items that spells the target
 * word. WordFormifyTrial picks a model item: the first item already typed MODEL, else the first
 * target, else the item with the longest text. It then marks that item MODEL and returns the trial
 * unchanged if any PREVIEW item exists. Otherwise it keeps one to eight PARSED items only if some
 * ordering of them concatenates to a string starting with the model text; if not, it removes them
 * and adds one item per hyphen-separated part or per letter, then shuffles. SortCorrectItemOrder
 * uses FindCandidates to rebuild the spelling order, backtracking through recursion when several
 * items fit.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.Tools;
using System.Text;
using System;

namespace QuateVia.ingame
{
	public class WordFormifyTool
	{

		/// <summary>
		/// Mutates and returns the same trial object; random is only passed on to Shuffle.
		/// </summary>
		public static Trial WordFormifyTrial(Trial trial, Random random = null)
		{
			TrialItem modelObject = null;

			// find object of type "model"
			foreach (TrialItem item in trial.Items)
			{
				if (item.itemType == ItemType.MODEL)
				{
					modelObject = item;
					break;
				}
			}

            // if there is no object of type "model", set target as model
            if (modelObject == null) {
                foreach (TrialItem item in trial.Items) {
                    if (item.isTarget) {
                        modelObject = item;
                        break;
                    }
                }
            }
			
			// if no model found, search the longest item among the trial items
			if (modelObject == null)
			{
				TrialItem longestItem = null;
				
				foreach (TrialItem item in trial.Items)
				{
					if (longestItem == null)
					{
						longestItem = item;
						continue;
					}
					
					// Strict comparison keeps the first of equally long items, e.g. "ab", "abc",
					// "xyz" picks "abc".
					if (longestItem.PlainText.Length < item.PlainText.Length)
					{
						longestItem = item;
					}
				}
				
				modelObject = longestItem;
			}
			
			modelObject.itemType = ItemType.MODEL;
			
			/*
		    * Collecting the texts of items of type PARSED
		    */
			List<string> permutationItemList = new List<string>();
		    bool previewExists = false;
				// One pass both collects PARSED texts and looks for a PREVIEW; a PREVIEW anywhere
				// returns at once, before any shuffle.
				for (int i = 0; i < trial.Items.Count; i++)
				{
					TrialItem trialItem = trial.Items[i];
					
					if (trialItem.itemType == ItemType.PREVIEW)
					{
						previewExists = true;
						return trial; // preview already parsed, pass
					}
					
					if (trialItem.itemType == ItemType.PARSED)
					{
						permutationItemList.Add(trialItem.PlainText);
					}
				}

		    /*
		     * Find permutations: if any permutation begins with the word, we can calculate valid solutions and do not have to generate "search mode"
		     */

            if (!previewExists && permutationItemList.Count > 0 && permutationItemList.Count < 9) // if word is longer than 8 letters (magic trick ;), just show the preview
		    {
		        string plainModelItem = modelObject.PlainText;
                PermutationGenerator generator = new PermutationGenerator();
		        List<List<string>> permutations = generator.Generate(permutationItemList);
		        bool permutationFound = false;
		        foreach (List<string> itemList in permutations)
		        {
		            StringBuilder sb = new StringBuilder();
		            foreach (string pItem in itemList)
		            {
		                sb.Append(pItem);
		            }
		            // A prefix match is enough, so extra trailing text is allowed, e.g. parts "ca"
		            // and "ts" match model "cat" via "cats".
		            if (sb.ToString().StartsWith(plainModelItem))
		            {
		                //valid permutation found
		                permutationFound = true;
		                break;
		            }
		        }
		        // if startswith-permutation not found, generate search mode 
                if (!permutationFound)
		        {
                    // Emptying the list makes the search-mode branch below run.
                    permutationItemList = new List<string>();
                    // remove all parsed items
                    for (int i = 0; i < trial.Items.Count; i++)
                    {
                        TrialItem trialItem = trial.Items[i];

                        if (trialItem.itemType == ItemType.PARSED)
                        {
                            // Stepping i back after RemoveAt re-checks the element that shifted
                            // into index i.
                            trial.Items.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }   
		    }
            //if search mode
            if (permutationItemList.Count == 0)
            {
                //split trial item word into single letters for generating search mode
                bool multiword = modelObject.PlainText.Contains("-");
                // A hyphenated model becomes one item per part, e.g. "ice-cream" gives "ice" and
                // "cream"; the hyphens themselves are not added.
                if (multiword)
                {
                    string[] parts = modelObject.PlainText.Split('-');

                    foreach (var part in parts)
                    {
                        TrialItem searchModeItem = new TrialItem(part, part, null);
                        trial.AddItem(searchModeItem);
                    }
                }
                else
                {
                    // Each character becomes its own item, e.g. "cat" gives "c", "a" and "t",
                    // alongside the model item itself.
                    foreach (char c in modelObject.PlainText)
                    {
                        TrialItem newItem = null;
                        if (c.Equals('-'))
                        {
                            // add hyphens from the search mode from the preview so they are always present
                            newItem = new TrialItem(c.ToString(), c.ToString(), null);
                            newItem.itemType = ItemType.PREVIEW;
                        }
                        else
                        {
                            newItem = new TrialItem(c.ToString(), c.ToString(), null);
                        }
                        trial.AddItem(newItem);
                    }
                }
            }
				
			//shuffle module objects
			trial.Items.Shuffle(random);
			
			return trial;
		}
		
		
		/// <summary>
		/// Returns the non-distractor, non-instruction items in the order that spells targetWord,
		/// or null when some step has no fitting item. The loop stops once every item is placed,
		/// trimming word by each chosen item's text and advancing startIndex by its length;
		/// leftover letters in word are not checked.
		/// </summary>
		public static List<TrialItem> SortCorrectItemOrder(string targetWord, List<TrialItem> itemList, int startIndex = 0)
		{
            string word = targetWord;
			List<TrialItem> candidates = null;
			// Works on a copy so removals never touch the caller's list.
			List<TrialItem> itemListClone = new List<TrialItem>(itemList);
			List<TrialItem> returnList = new List<TrialItem>();

            // remove distractors
            for (int i = 0; i < itemListClone.Count; i++)
            {
                TrialItem item = itemListClone[i];
                if (item.itemType == ItemType.DISTRACTOR || item.itemType == ItemType.INSTRUCTION)
					itemListClone.RemoveAt(i--);
            }

			while (itemListClone.Count > 0)
			{
				candidates = FindCandidates(word, itemListClone, startIndex);
				
				if(candidates.Count == 0)
				{
					UnityEngine.Debug.Log("no candidates for "+word);
					// Null also tells a recursive caller that the branch it tried is a dead end.
					return null;
				}
				else if(candidates.Count == 1)
				{
				    TrialItem trialItem = candidates[0];
                    string plainText = trialItem.PlainText;
                    itemListClone.Remove(trialItem);
                    returnList.Add(trialItem);
                    // E.g. word "cat" with item "c" leaves "at" and startIndex 1.
                    word = word.Substring(plainText.Length);
                    startIndex += plainText.Length;
				}
				else
				{
				    // Tries each candidate against a copy of the rest and commits the first whose
				    // remainder can be completed. E.g. for word "abc" with items "a", "ab", "c":
				    // "a" leaves "bc", where neither "ab" nor "c" fits, so null; "ab" leaves "c",
				    // which succeeds.
				    bool foundCandidate = false;
                    foreach (TrialItem trialItem in candidates)
				    {
				        string plainText = trialItem.PlainText;

				        List<TrialItem> remainingItems = new List<TrialItem>(itemListClone);
						remainingItems.Remove(trialItem);

				        if (SortCorrectItemOrder(word.Substring(plainText.Length), remainingItems, startIndex) != null)
				        {
					        itemListClone.Remove(trialItem);
							returnList.Add(trialItem);
					        word = word.Substring(plainText.Length);
					        startIndex += plainText.Length;
					        foundCandidate = true;
					        break;
                        }
				    }
                    if (!foundCandidate)
						return null;
				}
				candidates.Clear();
			}
			return returnList;
		}
		
		/// <summary>
		/// An item whose indexInWordFormingTarget equals index is returned alone, whatever its
		/// text. Otherwise every item whose text is a prefix of word is a candidate.
		/// </summary>
		static List<TrialItem> FindCandidates(string word, List<TrialItem> items, int index)
		{
			List<TrialItem> candidates = new List<TrialItem>();

			foreach (TrialItem trialItem in items)
			{
			    int targetWordIndex = trialItem.indexInWordFormingTarget;
                if (targetWordIndex == index)
			    {
			        string plain = trialItem.PlainText;
                    candidates.Add(trialItem);
                    return candidates;
			    }
			}

            // Items with identical text are interchangeable, so only the first of each text is
            // offered, e.g. two "a" items give one candidate.
            List<string> previouslyAdded = new List<string>();
            foreach (TrialItem trialItem in items)
			{
				string plain = trialItem.PlainText;
				if(word.StartsWith(plain) && !previouslyAdded.Contains(plain))
                {
					candidates.Add(trialItem);
                    previouslyAdded.Add(plain);
                }
					
			}

			return candidates;
		}
		
	}
}
