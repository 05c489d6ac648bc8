/*
 * Fills a statistics panel for one level stream with two lists of pooled rows: one per stream
 * level, and one per practised item built from the current player's mini logs. SetStream stores
 * the stream in a shared field and rebuilds both lists. Each rebuild reuses child rows by
 * position, creates any missing ones, then hides the surplus, so active rows always come before
 * hidden ones under each holder. The public sort methods collect the active rows, order them and
 * write that order back as sibling indices. Two sorting fields remember the last key and
 * direction, so calling the same sort again flips it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.levels;
using QuateVia.Protobuf.Logging;
using QuateVia.player;
using QuateVia.ingame;

namespace QuateVia.statistics {
	public class StreamStats : MonoBehaviour {
		
		public GameObject levelRowPrefab;
		public RectTransform levelStatsHolder;
		
		public GameObject itemRowPrefab;
		public RectTransform itemStatsHolder;
		public ItemStatsTooltip tooltip;
		public Gradient percentageGradient;

		/// <summary>
		/// Last level sort key and direction; each SortLevels method compares against it to decide
		/// whether to switch to the reversed variant.
		/// </summary>
		private StreamStatsSorting levelSorting;
		/// <summary>
		/// Last item sort key and direction, toggled the same way by the SortItems methods.
		/// </summary>
		private ItemStatsSorting itemSorting;

		/// <summary>
		/// Assigned only in SetStream; both Update methods read it, so they must run after it is
		/// set.
		/// </summary>
		private GameLevelStream stream;

		public void SetStream(GameLevelStream stream) {
			this.stream = stream;
			UpdateStreamStats();
			UpdateItemStats();
			
			// GetComponentInChildren only finds components on active objects, so the panel must
			// already be active here; the first Scrollbar found is set to 1, one end of its range,
			// after the rows are rebuilt.
			GetComponentInChildren<Scrollbar>().value = 1f;
		}

		private void OnEnable() {
			// The handler is attached only while the panel is enabled and detached in OnDisable,
			// so Escape reaches this panel only while it is shown.
			GInput.OnEscapePressedEvent += OnEscPressed;
		}

		private void OnDisable() {
			GInput.OnEscapePressedEvent -= OnEscPressed;
		}

		private bool OnEscPressed() {
			// Deactivating the panel also runs OnDisable, which detaches this handler; true is
			// what the escape event's invoker gets back.
			gameObject.SetActive(false);
			return true;
		}

		private void UpdateStreamStats() {
			var player = PlayerHandler.CurrentPlayer;

			// Row position i is filled with stream level i, so a rebuild lists levels in stream
			// order even after an earlier sort reordered the children.
			for(int i = 0; i < stream.streamLevels.Count; i++) {
				var level = stream.streamLevels[i];

				var row = GetLevelRow(i);
				row.SetLevel(player, level);
			}
			
			// hide rows not found
			for(int i = stream.streamLevels.Count; i < levelStatsHolder.childCount; i++) {
				levelStatsHolder.GetChild(i).gameObject.SetActive(false);
			}
		}

		private void UpdateItemStats() {
			var player = PlayerHandler.CurrentPlayer;

			// Entries come from a SortedDictionary, so item rows are laid out in its key order,
			// one row per distinct target.
			var itemData = GetStreamItemData(player, stream);

			var i = 0;
			foreach(var kvp in itemData) {
				var itemName = kvp.Key;
				var data = kvp.Value;
				
				// i counts the entries already placed, giving the consecutive indices 0, 1, 2 that
				// GetItemRow relies on to append new rows at the matching position.
				var row = GetItemRow(i);
				row.SetItem(player, itemName, data, tooltip, percentageGradient);

				i++;
			}
			
			// hide rows not found
			for(int j = i; j < itemStatsHolder.childCount; j++) {
				itemStatsHolder.GetChild(j).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Groups every trial in the collected logs by its target string. A target that appears in
		/// several logs or levels gets a single list holding all of its trials; for example, trials
		/// for "x" in two logs give one key "x" with both trials.
		/// </summary>
		private static SortedDictionary<string, List<ProtoMiniLogTrial>> GetStreamItemData(Player player, GameLevelStream stream) {
			var results = new SortedDictionary<string, List<ProtoMiniLogTrial>>();
			
			var miniLogs = new List<ProtoMiniLog>();
			
			// find logs for stream levels
			for (int j = 0; j < stream.streamLevels.Count; j++) {
				var level = stream.streamLevels[j];
				
				// Only practice levels (LEVEL) count, and writing, word-forming and sentence-forming
				// modules are excluded even then.
				if (level.settings.analysisSettings.levelIntention == LevelIntention.LEVEL
				    && level.moduleSettings.gameModule != IngameModule.BaseWritingGame
				    && level.moduleSettings.gameModule != IngameModule.WordFormingGame
				    && level.moduleSettings.gameModule != IngameModule.SentenceForming) {
					// The same list is passed by ref for each qualifying level, and the loop below
					// reads whatever it holds once every level has been visited.
					player.MiniLogs.FindLogsForLevel(level.FullName, ref miniLogs);
				}
			}

			for (int j = 0; j < miniLogs.Count; j++) {
				var miniLog = miniLogs[j];

				for (int i = 0; i < miniLog.trials.Count; i++) {
					var trial = miniLog.trials[i];
			
					// The first trial seen for a target creates its list, and later trials are
					// appended to it.
					if (!results.ContainsKey(trial.target)) {
						results[trial.target] = new List<ProtoMiniLogTrial>();
					}

					var itemData = results[trial.target];
					itemData.Add(trial);
				}
			}

			return results;
		}

		/// <summary>
		/// Returns the row at position index, reactivating it, or instantiates a prefab copy as the
		/// last child when the holder has too few rows. Callers ask for 0, 1, 2 in order, so a new
		/// row lands exactly at index.
		/// </summary>
		private ItemStats GetItemRow(int index) {
			RectTransform rowTrans = null;
			if(index >= itemStatsHolder.childCount) {
				// create new
				
				var go = Instantiate(itemRowPrefab);
				rowTrans = go.transform as RectTransform;
				// Passing false keeps the prefab's local RectTransform values instead of
				// preserving its world position under the new parent.
				rowTrans.SetParent(itemStatsHolder, false);
			} else {
				// use existing

				rowTrans = itemStatsHolder.GetChild(index) as RectTransform;
				rowTrans.gameObject.SetActive(true);
			}
			
			return rowTrans.GetComponent<ItemStats>();
		}

		/// <summary>
		/// Uses the same pooling as GetItemRow, for level rows.
		/// </summary>
		private LevelStats GetLevelRow(int index) {
			RectTransform rowTrans = null;
			if(index >= levelStatsHolder.childCount) {
				// create new
				
				var go = Instantiate(levelRowPrefab);
				rowTrans = go.transform as RectTransform;
				rowTrans.SetParent(levelStatsHolder, false);
			} else {
				// use existing

				rowTrans = levelStatsHolder.GetChild(index) as RectTransform;
				rowTrans.gameObject.SetActive(true);
			}
			
			// Written for reused rows too, as a sort may have moved them; level comparers use it as
			// the original order.
			rowTrans.GetComponent<LevelStats>().index = index;
			return rowTrans.GetComponent<LevelStats>();
		}

		public void TestShow() {
			gameObject.SetActive(true);
			
			// Activating first attaches the escape handler and lets the Scrollbar lookup in
			// SetStream find active children; the stream shown is the first one returned by
			// GameLevels.
			SetStream(GameLevels.Instance.GetStreamsReference()[0]);
		}
		
		
		/// <summary>
		/// Collects rows from the top until the first inactive child. This covers every active row
		/// because rebuilds and sorts keep hidden rows after the active ones.
		/// </summary>
		private List<LevelStats> GetLevelObjects() {
			var levelStatsObjects = new List<LevelStats>();
			for(int i = 0; i < levelStatsHolder.childCount; i++) {
				var t = levelStatsHolder.GetChild(i);

				if (!t.gameObject.activeSelf) break;
				
				levelStatsObjects.Add(t.GetComponent<LevelStats>());
			}

			return levelStatsObjects;
		}
		
		/// <summary>
		/// Uses the same scan as GetLevelObjects, for item rows.
		/// </summary>
		private List<ItemStats> GetItemObjects() {
			var itemStatsObjects = new List<ItemStats>();
			for(int i = 0; i < itemStatsHolder.childCount; i++) {
				var t = itemStatsHolder.GetChild(i);
				
				if (!t.gameObject.activeSelf) break;
				
				itemStatsObjects.Add(t.GetComponent<ItemStats>());
			}

			return itemStatsObjects;
		}

		/// <summary>
		/// Orders by the index written in GetLevelRow, which is the position in the stream;
		/// reversed swaps the operands to give descending order.
		/// </summary>
		struct LevelStatsOriginalIndexComparer : IComparer<LevelStats> {
			private bool reversed;
		
			public LevelStatsOriginalIndexComparer(bool reversed) {
				this.reversed = reversed;
			}
		
			public int Compare(LevelStats o1, LevelStats o2) {
				// Sorting by original index
		
				if (reversed) {
					return o2.index.CompareTo(o1.index);
				} else {
					return o1.index.CompareTo(o2.index);
				}
			}
		}
		
		/// <summary>
		/// Orders by time, falling back to the index comparer with the same direction when times
		/// are equal. For example, equal times with indices 2 and 5 put 5 first when reversed and 2
		/// first otherwise.
		/// </summary>
		struct LevelStatsTimeComparer : IComparer<LevelStats> {
			private bool reversed;
		
			public LevelStatsTimeComparer(bool reversed) {
				this.reversed = reversed;
			}
		
			public int Compare(LevelStats o1, LevelStats o2) {
				// Sorting by time

				if (o1.time == o2.time) {
					// If time is the same, sort by index
					return new LevelStatsOriginalIndexComparer(reversed).Compare(o1, o2);
				}

				if (reversed) {
					return o2.time.CompareTo(o1.time);	
				} else {
					return o1.time.CompareTo(o2.time);
				}
			}
		}
		
		/// <summary>
		/// Follows the same scheme as LevelStatsTimeComparer, keyed on percentage, with index as
		/// the tie-break in the same direction.
		/// </summary>
		struct LevelStatsPercentageComparer : IComparer<LevelStats> {
			private bool reversed;
		
			public LevelStatsPercentageComparer(bool reversed) {
				this.reversed = reversed;
			}
		
			public int Compare(LevelStats o1, LevelStats o2) {
				// Sorting by percentage

				if (o1.percentage == o2.percentage) {
					// If percentage is the same, sort by index
					return new LevelStatsOriginalIndexComparer(reversed).Compare(o1, o2);
				}

				if (reversed) {
					return o2.percentage.CompareTo(o1.percentage);	
				} else {
					return o1.percentage.CompareTo(o2.percentage);
				}
			}
		}
		
		/// <summary>
		/// Follows the same scheme as LevelStatsTimeComparer, keyed on the played count.
		/// </summary>
		struct LevelStatsTimesPlayedComparer : IComparer<LevelStats> {
			private bool reversed;
		
			public LevelStatsTimesPlayedComparer(bool reversed) {
				this.reversed = reversed;
			}
		
			public int Compare(LevelStats o1, LevelStats o2) {
				// Sorting by times played

				if (o1.played == o2.played) {
					// If times played is the same, sort by index
					return new LevelStatsOriginalIndexComparer(reversed).Compare(o1, o2);
				}

				if (reversed) {
					return o2.played.CompareTo(o1.played);	
				} else {
					return o1.played.CompareTo(o2.played);
				}
			}
		}
		
		/// <summary>
		/// Compares percentage only, with no tie-break, so rows with equal values can end up in any
		/// relative order after List.Sort.
		/// </summary>
		struct ItemStatsPercentageComparer : IComparer<ItemStats> {
			private bool reversed;
		
			public ItemStatsPercentageComparer(bool reversed) {
				this.reversed = reversed;
			}
		
			public int Compare(ItemStats o1, ItemStats o2) {
				// Sorting by percentage
				
				if (reversed) {
					return o2.percentage.CompareTo(o1.percentage);	
				} else {
					return o1.percentage.CompareTo(o2.percentage);
				}
			}
		}

		/// <summary>
		/// Works like ItemStatsPercentageComparer, keyed on timesShown.
		/// </summary>
		struct ItemStatsTimesComparer : IComparer<ItemStats> {
			private bool reversed;
		
			public ItemStatsTimesComparer(bool reversed) {
				this.reversed = reversed;
			}
		
			public int Compare(ItemStats o1, ItemStats o2) {
				// Sorting by times shown
				
				if (reversed) {
					return o2.timesShown.CompareTo(o1.timesShown);	
				} else {
					return o1.timesShown.CompareTo(o2.timesShown);
				}
			}
		}

		/// <summary>
		/// Calling this again while sorted ascending by index switches to descending; from any
		/// other state it selects ascending. The state changes even when fewer than two rows leave
		/// nothing to reorder.
		/// </summary>
		public void SortLevelsByIndex() {
			if (levelSorting == StreamStatsSorting.index) {
				levelSorting = StreamStatsSorting.indexReversed;
			} else {
				levelSorting = StreamStatsSorting.index;
			}
			
			var levelStatsObjects = GetLevelObjects();
			if (levelStatsObjects.Count < 2) {
				return; // no point to sort
			}
			
			levelStatsObjects.Sort(new LevelStatsOriginalIndexComparer(levelSorting == StreamStatsSorting.indexReversed));
				
			for(int i = 0; i < levelStatsObjects.Count; i++) {
				// Writing sibling positions 0 to n-1 moves the active rows to the top in sorted
				// order and leaves the hidden rows after them.
				levelStatsObjects[i].transform.SetSiblingIndex(i);
			}
		}
		
		/// <summary>
		/// Toggles time order the same way SortLevelsByIndex toggles index order.
		/// </summary>
		public void SortLevelsByTime() {
			if (levelSorting == StreamStatsSorting.time) {
				levelSorting = StreamStatsSorting.timeReversed;
			} else {
				levelSorting = StreamStatsSorting.time;
			}
			
			var levelStatsObjects = GetLevelObjects();
			if (levelStatsObjects.Count < 2) {
				return; // no point to sort
			}
			
			levelStatsObjects.Sort(new LevelStatsTimeComparer(levelSorting == StreamStatsSorting.timeReversed));
				
			for(int i = 0; i < levelStatsObjects.Count; i++) {
				levelStatsObjects[i].transform.SetSiblingIndex(i);
			}
		}
		
		/// <summary>
		/// Toggles percentage order the same way SortLevelsByIndex toggles index order.
		/// </summary>
		public void SortLevelsByPercentage() {
			if (levelSorting == StreamStatsSorting.percentage) {
				levelSorting = StreamStatsSorting.percentageReversed;
			} else {
				levelSorting = StreamStatsSorting.percentage;
			}
			
			var levelStatsObjects = GetLevelObjects();
			if (levelStatsObjects.Count < 2) {
				return; // no point to sort
			}
			
			levelStatsObjects.Sort(new LevelStatsPercentageComparer(levelSorting == StreamStatsSorting.percentageReversed));
				
			for(int i = 0; i < levelStatsObjects.Count; i++) {
				levelStatsObjects[i].transform.SetSiblingIndex(i);
			}
		}
		
		/// <summary>
		/// Toggles played-count order the same way SortLevelsByIndex toggles index order.
		/// </summary>
		public void SortLevelsByTimes() {
			if (levelSorting == StreamStatsSorting.timesPlayed) {
				levelSorting = StreamStatsSorting.timesPlayedReversed;
			} else {
				levelSorting = StreamStatsSorting.timesPlayed;
			}
			
			var levelStatsObjects = GetLevelObjects();
			if (levelStatsObjects.Count < 2) {
				return; // no point to sort
			}
			
			levelStatsObjects.Sort(new LevelStatsTimesPlayedComparer(levelSorting == StreamStatsSorting.timesPlayedReversed));
				
			for(int i = 0; i < levelStatsObjects.Count; i++) {
				levelStatsObjects[i].transform.SetSiblingIndex(i);
			}
		}
		
		/// <summary>
		/// Reads the displayed name text rather than a stored field, and orders with LINQ, whose
		/// OrderBy and OrderByDescending keep equal keys in their current order.
		/// </summary>
		public void SortItemsByName() {
			if (itemSorting == ItemStatsSorting.name) {
				itemSorting = ItemStatsSorting.nameReversed;
			} else {
				itemSorting = ItemStatsSorting.name;
			}
			
			var itemStatObjects = GetItemObjects();
			if (itemStatObjects.Count < 2) {
				return; // no point to sort
			}

			// Padding each name on the left with spaces to the longest length right-aligns the
			// keys. Where a space orders before letters and digits, shorter names sort first; for
			// example, with maxLen 2, "c" becomes " c" and comes before "ab".
			var maxLen = itemStatObjects.Max(x => x.itemNameObj.text.Length);
			
			if (itemSorting == ItemStatsSorting.name) {
				itemStatObjects = itemStatObjects.OrderBy(x => x.itemNameObj.text.PadLeft(maxLen, ' ')).ToList();
			} else {
				itemStatObjects = itemStatObjects.OrderByDescending(x => x.itemNameObj.text.PadLeft(maxLen, ' ')).ToList();
			}
				
			for(int i = 0; i < itemStatObjects.Count; i++) {
				itemStatObjects[i].transform.SetSiblingIndex(i);
			}
		}
		
		/// <summary>
		/// Toggles item percentage order, following the pattern of the level sorts.
		/// </summary>
		public void SortItemsByPercentage() {
			if (itemSorting == ItemStatsSorting.percentage) {
				itemSorting = ItemStatsSorting.percentageReversed;
			} else {
				itemSorting = ItemStatsSorting.percentage;
			}
			
			var itemStatObjects = GetItemObjects();
			if (itemStatObjects.Count < 2) {
				return; // no point to sort
			}
			
			itemStatObjects.Sort(new ItemStatsPercentageComparer(itemSorting == ItemStatsSorting.percentageReversed));
				
			for(int i = 0; i < itemStatObjects.Count; i++) {
				itemStatObjects[i].transform.SetSiblingIndex(i);
			}
		}
		
		/// <summary>
		/// Toggles item times-shown order, following the pattern of the level sorts.
		/// </summary>
		public void SortItemsByTimes() {
			if (itemSorting == ItemStatsSorting.times) {
				itemSorting = ItemStatsSorting.timesReversed;
			} else {
				itemSorting = ItemStatsSorting.times;
			}
			
			var itemStatObjects = GetItemObjects();
			if (itemStatObjects.Count < 2) {
				return; // no point to sort
			}
			
			itemStatObjects.Sort(new ItemStatsTimesComparer(itemSorting == ItemStatsSorting.timesReversed));
				
			for(int i = 0; i < itemStatObjects.Count; i++) {
				itemStatObjects[i].transform.SetSiblingIndex(i);
			}
		}
	}
}
