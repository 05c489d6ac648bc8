/*
 * Builds and keeps the ordered list of map level batches. LoadLevels rebuilds them from saved
 * progress. AddNewLevel appends a batch to the right of the last one and fills it with shuffled
 * levels, sticker book and shop pawns, and decorators. GetProgress turns the batches back into
 * saveable data. Each batch's selection event is relayed through this component's own event. Shop
 * pawns come from a static queue shared by all instances, which GetNextShop refills when used up
 * and ResetShopQueue clears.
 */
using QuateVia.levels;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	public class MapLevelCreator : MonoBehaviour
	{
        /// <summary>
        /// Column where the first batch starts when no batch exists yet.
        /// </summary>
        private const int COLUMNS_TO_FIRST_LEVEL = 2;
        /// <summary>
        /// Width of every batch made by AddNewLevel: the first spans columns 2 to 11 and the next
        /// starts at 12.
        /// </summary>
        private const int COLUMNS_PER_LEVEL_BATCH = 10;

        public MapLevelBatch mapLevelBatchPrefab;
        public Grid grid;
        public MapPositionRandomizer positionRandomizer;
        [NonSerialized]
        public List<MapLevelBatch> levelBatches = new List<MapLevelBatch>();

        public MapPawnFactory shopPawnFactory;

        /// <summary>
        /// Static, so the shuffled shop order survives across instances; null makes GetNextShop
        /// rebuild it from the factory.
        /// </summary>
        private static List<string> shopPawnQueue = null;
        /// <summary>
        /// Count of queue entries from index 0 not yet handed out in the current shuffle.
        /// </summary>
        private static int shopsLeft = 0;

        public event MapLevelBatch.LevelSelectedHandler LevelSelectedListeners;

        /// <summary>
        /// Builds a new list on every read, with each batch's level pawns in batch order.
        /// </summary>
        public IList<MapPawn> AllLevelPawns
        {
            get
            {
                List<MapPawn> result = new List<MapPawn>();
                foreach (MapLevelBatch levelBatch in levelBatches)
                {
                    result.AddRange(levelBatch.levels.Pawns);
                }
                return result;
            }
        }

        public IList<MapPawn> AllDecoratorPawns
        {
            get
            {
                List<MapPawn> result = new List<MapPawn>();
                foreach (MapLevelBatch levelBatch in levelBatches)
                {
                    result.AddRange(levelBatch.decorators.Pawns);
                }
                return result;
            }
        }

        public IList<MapPawn> GetAllPawns()
        {
            List<MapPawn> result = new List<MapPawn>();
            result.AddRange(AllLevelPawns);
            result.AddRange(AllDecoratorPawns);
            return result;
        }

        public MapLevelBatch LastLevel
        {
            get
            {
                if (levelBatches.Count > 0)
                    return levelBatches[levelBatches.Count - 1];
                return null;
            }
        }

        /// <summary>
        /// The null check lets a batch report a selection when nobody has subscribed here.
        /// </summary>
        private void HandleLevelSelected(MapPawn levelPawn, MapLevelBatch levelBatch)
        {
            if (LevelSelectedListeners != null)
            {
                LevelSelectedListeners(levelPawn, levelBatch);
            }
        }

        /// <summary>
        /// Replaces the list with one batch per history entry, in history order.
        /// </summary>
        public void LoadLevels(List<MapLevelProgress> history)
        {
            levelBatches = new List<MapLevelBatch>(history.Count);
            foreach (MapLevelProgress progress in history)
            {
                var levelBatch = Instantiate(mapLevelBatchPrefab);
                levelBatch.CreateFrom(progress, this);
                levelBatch.LevelSelectedListeners += HandleLevelSelected;
                levelBatches.Add(levelBatch);
            }
        }

        public MapLevelBatch AddNewLevel(IList<GameLevel> gameLevels)
        {
            // The index follows the last batch's own index, so it is 0 only for an empty list.
            int nextIndex = levelBatches.Count > 0 ? LastLevel.index + 1 : 0;
            var newLevel = Instantiate(mapLevelBatchPrefab);
            newLevel.Initialize(nextIndex, this);
            newLevel.LevelSelectedListeners += HandleLevelSelected;
            // move the new level further to the right than the previous.
            newLevel.firstColumn = levelBatches.Count > 0 ? LastLevel.lastColumn + 1 : COLUMNS_TO_FIRST_LEVEL;
            newLevel.lastColumn = newLevel.firstColumn + COLUMNS_PER_LEVEL_BATCH - 1;
            levelBatches.Add(newLevel);

            if (gameLevels != null && gameLevels.Count > 0)
            {
                gameLevels.Shuffle();
                newLevel.AddLevels(gameLevels);

                var currentPlayer = player.PlayerHandler.CurrentPlayer;
                var timesPassed = currentPlayer.playedLevels.GetTimesPassed();

                // A positive extra-activity limit switches to the session rule, which adds a
                // sticker book and a shop whenever extras are available. The pass-count schedule
                // below does not run in that case.
                if (game.GameSettings.researchSettings.limitExtraActivitySeconds > 0)
                {
                    //There will be shop/extraactivity levels in the batch until this conditional is true
                    if (player.PlayerHandler.CurrentPlayerSessionTimes.extrasAvailable)
                    {
                        newLevel.AddLevels(new List<string> { "StickerBook Pawn" });
                        string nextShopString = GetNextShop();
                        newLevel.AddLevels(new List<string> { nextShopString });
                    }
                }
                else
                {
                    // A sticker book is added when timesPassed is 1, 4, 7 and so on, but not at 0.
                    if ((timesPassed % 3) == 1) //every third level has a stickerbook on it
                    {
                        newLevel.AddLevels(new List<string> { "StickerBook Pawn" });
                    }

                    // The stored pass count at which the next shop appears; it is 0 when never
                    // set.
                    var nextShopTimesPlayed = currentPlayer.progress.GetSetting<int>(player.ProgressID.levelsPlayedBeforeShowingNextShopScreen, 0);

                    // A target four or more passes ahead is reset to 0. For example, a target of 9
                    // with 5 passes is reset, so a new target is scheduled right away.
                    if (nextShopTimesPlayed >= timesPassed + 4)
                    {
                        currentPlayer.progress.SetSetting(player.ProgressID.levelsPlayedBeforeShowingNextShopScreen,
                            0, player.DataChangeImportance.DoesNotTriggerSaveToServer);
                        nextShopTimesPlayed = 0;
                    }

                    // Once the target is reached, a new one is stored: 1 when there are no passes,
                    // otherwise timesPassed plus a random step. At 0 passes no shop is placed, so
                    // the first shop comes on a later batch.
                    if (timesPassed >= nextShopTimesPlayed)
                    {
                        if (timesPassed == 0)
                        {
                            nextShopTimesPlayed = 1;
                        }
                        else
                        {
                            nextShopTimesPlayed = timesPassed + RandRange.RandInt(2, 4);
                        }

                        currentPlayer.progress.SetSetting(player.ProgressID.levelsPlayedBeforeShowingNextShopScreen,
                            nextShopTimesPlayed, player.DataChangeImportance.DoesNotTriggerSaveToServer);

                        if (timesPassed > 0)
                        {
                            string nextShopString = GetNextShop();
                            newLevel.AddLevels(new List<string> { nextShopString });
                        }
                    }
                    // In dynamic mode each shop pawn now in the batch advances its inventory's
                    // progress, using the inventory prefab name as the key.
                    if (game.GameSettings.shopSettings.progressType == game.ShopSettings.ProgressType.Dynamic)
                    {
                        for (int i = 0; i < newLevel.levels.Pawns.Count; i++)
                        {
                            var pawn = newLevel.levels.Pawns[i];
                            //If pawn is a shop...
                            MapShopPawn shop = pawn as MapShopPawn;
                            if (shop != null && shop.shopInventoryPrefab != null)
                            {
                                string id = shop.shopInventoryPrefab.name;
                                ShopInventory.AdvanceShopProgress(id);
                            }
                        }
                    }
                }
            }

            // Decorators are added even when no game levels were given.
            int decoratorAmount = RandRange.RandInt(8, 13);
            newLevel.AddDecorators(decoratorAmount);
            return newLevel;
        }

        public static void ResetShopQueue()
        {
            shopPawnQueue = null;
        }

        /// <summary>
        /// Hands out ids counting down from the end of the shuffled queue until all have been used,
        /// then reshuffles. With three ids it returns indices 2, 1 and 0, then reshuffles.
        /// </summary>
        private string GetNextShop()
        {
            if (shopPawnQueue == null)
            {
                shopPawnQueue = shopPawnFactory.GetIds();
                shopsLeft = 0;
                // Dropped once when the queue is built, so the shoe shop is never offered here.
                shopPawnQueue.Remove("Shop Pawn - Shoes");
            }

            if (shopsLeft <= 0)
            {
                shopPawnQueue.Shuffle();
                shopsLeft = shopPawnQueue.Count;
            }

            --shopsLeft;
            return shopPawnQueue[shopsLeft];
        }

        /// <summary>
        /// One entry per batch in list order, the order LoadLevels reads back.
        /// </summary>
        public List<MapLevelProgress> GetProgress()
        {
            List<MapLevelProgress> levelProgress = new List<MapLevelProgress>(levelBatches.Count);
            for (int i = 0; i < levelBatches.Count; ++i)
            {
                levelProgress.Add(levelBatches[i].GetProgress());
            }
            return levelProgress;
        }

    }
}
