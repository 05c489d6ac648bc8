/*
 * Edits an ordered list of level ids for a set of selected players. Each level is shown as a row
 * cloned from a hidden template, with up, down and remove buttons, and levels are added through
 * the level picker menu. Every edit marks the menu dirty and rebuilds the whole list. ApplyChanges
 * writes the list into each player's progress, saves it locally and, when servers are used and
 * reachable, queues a send of the game state. A static helper loads several players' data from the
 * server behind a progress dialog and reports whether every load succeeded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.levels;
using System;
using QuateVia.levelselector;
using QuateVia.connection;
using QuateVia.game;
using Localization;

namespace QuateVia.ui.menus
{
    public class EditLevelQueueMenu : BaseMenu
    {
        #region members
        [Header("Edit Level Queue Menu")]
        [SerializeField] GameObject queueItemModel;
        [SerializeField] RectTransform queueContents;
        [SerializeField] Transform addLevelButton;

        [Space]
        [SerializeField] LevelIconCollection levelIcons;
        [SerializeField] Sprite missingLevelIconSprite;
        [SerializeField] Sprite demoLevelIconSprite;

        /// <summary>
        /// Counters shared by EnsurePlayerDataIsLoaded and PlayerDataLoaded; reset at the start of
        /// each load.
        /// </summary>
        static int playersWithErrors;
        static int playersLoaded = 0;
        #endregion members

        #region properties
        public List<Player> SelectedPlayers { get; set; }

        public List<string> LevelQueue { get; set; }

        /// <summary>
        /// Set by every edit; ApplyChanges only saves when it is true.
        /// </summary>
        public bool IsDirty { get; set; }
        #endregion properties
        #region methods
        // create new list entry
        void PopulateList(bool scrollToBottom = true)
        {
            // destroy every entry except the first (which is a hidden model) and the last (the "add level" item)
            for (int i=queueContents.childCount-2; i>0; i--)
            {
                // Destroyed immediately, not at the end of the frame, so the old rows are gone
                // before the new ones are cloned. Iterating downward keeps the remaining indices
                // valid.
                DestroyImmediate(queueContents.GetChild(i).gameObject);
            }

            int itemCount = 0;
            if (LevelQueue != null) itemCount = LevelQueue.Count;
            if (itemCount > 0)
            {
                // The template is active while it is cloned so the clones are active too; it is
                // hidden again afterwards.
                queueItemModel.SetActive(true);

                for (int i = 0; i < LevelQueue.Count; i++)
                {
                    var levelId = LevelQueue[i];
                    var newLevel = GameLevels.Instance.GetLevel(levelId);

                    if (newLevel == null)
                    {
                        // This level has been removed
                        LevelQueue.RemoveAt(i--);
                        // The decrement makes the next id, which shifted into slot i, get checked;
                        // the numbering stays consecutive. This removal does not set IsDirty.
                        continue;
                    }

                    var newEntry = Instantiate(queueItemModel, queueContents);
                    var entry = newEntry.GetComponent<LevelQueueUIEntry>();
                    entry.levelName.text = $"<alpha=#80><b>{ i+1}.</b><alpha=#ff> {newLevel.StreamName} : {newLevel.VisibleName}";
                    entry.levelIcon.sprite = newLevel.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite);

                    // callbacks
                    var levelIndex = i;
                    // The first row cannot move up and the last cannot move down, which keeps
                    // ReorderLevel's index plus offset inside the list.
                    entry.upButton.interactable = i > 0;
                    entry.downButton.interactable = i < LevelQueue.Count - 1;
                    entry.upButton.onClick.AddListener(() => ReorderLevel(levelIndex, -1));
                    entry.downButton.onClick.AddListener(() => ReorderLevel(levelIndex, 1));
                    entry.removeButton.onClick.AddListener(() => RemoveLevel(levelIndex));
                }
            }
            queueItemModel.SetActive(false);

            // move the "add level" item to the end of the queue
            addLevelButton.SetAsLastSibling();

            if (scrollToBottom)
            {
                EventScheduler.Instance.ScheduleNextFrame(() =>
                {
                    // Deferred a frame so the scroll rect sees the rebuilt content; a normalized
                    // position of 0 is the bottom.
                    queueContents.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0;
                });
            }
        }

        internal override void OnShowMenu()
        {
            PopulateList();
        }

        public void AddLevelToQueue()
        {
            // The picker gets OnLevelSelected as its callback, so a picked level is appended and
            // the list scrolls to it.
            MenuManager.Instance.SwitchMenu("LevelPickerMenu", (GameObject menu) =>
            {
                var levelPickerMenu = menu.GetComponent<LevelPickerMenu>();
                levelPickerMenu.OnLevelSelected = OnLevelSelected;
            });
        }

        void OnLevelSelected(GameLevel level)
        {
            IsDirty = true;

            if (LevelQueue == null) LevelQueue = new List<string>();
            // The level is stored by its FullName, the same id that GetLevel resolves in
            // PopulateList.
            LevelQueue.Add(level.FullName);
            PopulateList(true);
        }

        void RemoveLevel(int index)
        {
            IsDirty = true;
            LevelQueue.RemoveAt(index);
            // Rebuilt without scrolling so the view stays where the user was working.
            PopulateList(false);
        }

        void ReorderLevel(int index, int offset)
        {
            IsDirty = true;
            // Swaps with the neighbour, e.g. index 2 with offset -1 swaps entries 1 and 2.
            var proxy = LevelQueue[index + offset];
            LevelQueue[index + offset] = LevelQueue[index];
            LevelQueue[index] = proxy;
            PopulateList(false);
        }

        public void ApplyChanges()
        {
            // With no edits nothing is saved or sent.
            if(!IsDirty)
            {
                BackToPreviousMenu();
                return;
            }
            
            // add the level queue to the PlayerProgress of selected players
            foreach (var player in SelectedPlayers)
            {
                // Players without loaded progress are skipped, yet they are still included in the
                // count logged at the end.
                if (player.progress == null)
                {
                    // If playerdata is not loaded -> Assume something is wrong
                    Debug.LogWarning($"Player progress should be loaded at this point! Player {player.playerName} / {player.playerID}");
                    continue;
                }

                if (LevelQueue == null || LevelQueue.Count <= 0)
                {
                    // remove the level queue Setting (= empty queue)
                    player.progress.RemoveSetting(ProgressID.levelQueue, DataChangeImportance.DoesNotTriggerSaveToServer);
                }
                else
                {
                    // A copy of the list is stored, so later edits in this menu do not change the
                    // saved setting.
                    player.progress.SetSetting(ProgressID.levelQueue, new List<string>(LevelQueue), DataChangeImportance.DoesNotTriggerSaveToServer);
                }

                player.ChangeGraphoPointsCount(1);

                PlayerHandler.SavePlayerToDisk(player);
                PlayerDataSaver.Instance.SaveToDisk();

                if (GameSettings.onlineSettings.useServers && 
                    GameServer.ConnectionAvailable)
                {
                    // The setting change itself does not trigger a server save, so the state is
                    // sent explicitly here; PlayerDataSent only logs failures.
                    GameServer.Instance.QueueNetworkCall(() =>
                    {
                        GameServer.Instance.SetGameState(player, PlayerDataSent);
                    });
                }
            }

            Debug.Log($"Updated level queue for {SelectedPlayers.Count} players.");
            BackToPreviousMenu();
        }

        internal override void OnLeavingMenus()
        {
            base.OnLeavingMenus();

            // Cleared so the next opening starts from whatever the caller assigns.
            LevelQueue = null;
            SelectedPlayers = null;
        }

        /// <summary>
        /// SelectedPlayers must be loaded this way before ApplyChanges, which skips any player
        /// without progress. With an empty list no load starts, so the dialog stays open and
        /// finishedCallback is never called.
        /// </summary>
        public static void EnsurePlayerDataIsLoaded(List<Player> players, BoolDelegate finishedCallback)
        {
            playersLoaded = 0;
            playersWithErrors = 0;

            ProgressDialogUI.ShowProgressDialog(Language.Get("loadingPlayers", "Servers"), true);

            // load the data of every player; finish when we got them all
            foreach (var player in players)
            {
                // Each result is moved to the main thread before the counters and the dialog are
                // touched.
                PlayerHandler.LoadGameStateFromServer(player, null, (bool success) => { Loom.QueueOnMainThread(() => PlayerDataLoaded(players, player, success, finishedCallback)); });
            }
        }

        static void PlayerDataLoaded(List<Player> players, Player loadedPlayer, bool success, BoolDelegate finishedCallback)
        {
            playersLoaded++;

            if (!success)
            {
                playersWithErrors++;
                Debug.LogError($" - failed to load player data for {loadedPlayer.playerName}/{loadedPlayer.playerID}");   
            }

            // Example: with 3 players and one failed load, the third callback closes the dialog
            // and passes false.
            if (playersLoaded >= players.Count)
            {
                // everyone is loaded :)
                ProgressDialogUI.CloseProgressDialog();

                finishedCallback?.Invoke(playersWithErrors == 0);
            }
        }

        /// <summary>
        /// Only logs; no retry is made on failure.
        /// </summary>
        static void PlayerDataSent(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            if(result != GraphoStatusCode.OK)
            {
                Debug.LogWarning($" - Failed attempt to send data for {player.playerName}/{player.playerID}:\nlocal ver:{localDataVersion}, local ts:{localDataTimeStamp}, local points:{localGraphoPoints}, server ver: {serverDataVersion}, server ts: {serverDataTimeStamp}, server points:{serverGraphopoints}");
                Debug.LogError($"Failed to send player data after level queue edit! Result: {result}");
            }
        }
        #endregion methods
    }
}
