/*
 * Lets the user pick registered, non-archived players from the current group and force their data
 * to or from the server. Enabling the menu builds one toggle entry per player. The upload and
 * download actions first rebuild the selection from the toggles and check that servers are
 * enabled, the user is not local and a connection exists. They then act on each selected
 * registered player. Upload sends locally loaded data and leaves the menu open, while download
 * deletes local save files and closes with a reload.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.user;
using QuateVia.connection;
using System.IO;

namespace QuateVia.playerregistration
{
    public class ForceSync : ui.menus.BaseMenu
    {
        [SerializeField]
        public AdoptablePlayerEntry adoptablePlayerPrefab = null;
        [SerializeField]
        public RectTransform playersHolder = null;

        /// <summary>
        /// One entry per player returned by GetUserPlayers; this menu owns them, and ClearEntries
        /// destroys their GameObjects.
        /// </summary>
        private List<AdoptablePlayerEntry> playerEntries = new List<AdoptablePlayerEntry>();
        /// <summary>
        /// A snapshot of toggled entries, rebuilt by UpdateSelected when an action runs rather than
        /// kept live as toggles change.
        /// </summary>
        private List<AdoptablePlayerEntry> selectedEntries = new List<AdoptablePlayerEntry>();
        public void Close(bool reload)
        {
            // Entries are destroyed before leaving, so the next OnEnable starts from an empty
            // list.
            ClearEntries();
            MenuManager.Instance.BackToPreviousMenu();

            // The player selector is reloaded only when it is the current scene; the group is
            // reset before the forced reload and the module reactivation.
            if (reload && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.PlayerSelector)
            {               
                UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();             
                PlayerSelector.ForcePlayersReload();
                Game.Instance.ActivateModule(SceneName.PlayerSelector);
            }
        }

        private void OnEnable()
        {
            // Rebuilt each time the menu becomes active, so the list reflects the current group.
            Populate();
        }

        private void Populate()
        {
            // Clearing first avoids duplicate entries if old ones still exist.
            ClearEntries();
            List<Player> players = GetUserPlayers();
            // Null means there is no group or an empty group, which leaves the list empty.
            if (players != null)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    AdoptablePlayerEntry spce = Instantiate(adoptablePlayerPrefab);
                    // Passing false keeps the prefab's local layout values under the holder.
                    spce.transform.SetParent(playersHolder, false);
                    spce.Player = players[i];               
                    playerEntries.Add(spce);
                }
            }
        }

        private void ClearEntries()
        {
            selectedEntries.Clear();
            for (int i = 0; i < playerEntries.Count; i++)
            {
                Destroy(playerEntries[i].gameObject);
            }
            playerEntries.Clear();
        }

        public List<Player> GetUserPlayers()
        {
            var group = UserHandler.Instance.CurrentUser.CurrentGroup;
            // Only a missing or empty group returns null; a group with players still yields an
            // empty list if all of them are unregistered or archived.
            if (group != null && group.count > 0)
            { 
                List<Player> players = new List<Player>();
                foreach (var player in group.iterablePlayers)
                {                
                    if (player.IsRegistered && !PlayerManager.IsArchived(player.playerID))
                    { 
                        players.Add(player);
                    }
                }
                return players;
            }
            return null;
        }

        public void ForceUploadSelected()
        {
            // Upload and download share this check; when it fails, nothing is selected, sent or
            // deleted.
            if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && GameServer.ConnectionAvailable)
            {
                Debug.Log("Force send player data");
                UpdateSelected();

                for (int i = 0; i < selectedEntries.Count; i++)
                {
                    Player player = selectedEntries[i].Player;

                    // GetUserPlayers already filtered on registration; the check is repeated at
                    // send time.
                    if (player.IsRegistered)
                    {
                        // Loaded right before sending, so the upload carries the player's local
                        // data.
                        player.LoadLocalData();
                        PlayerHandler.SendPlayerData(player, true, null);
                    }
                }
            }
            else
            {
                // Only the error dialog is shown; the menu stays open.
                MenuManager.Instance.ShowErrorDialog(null, "No server connection!", null);
            }
        }

        public void ForceDownloadSelected()
        {
            if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && GameServer.ConnectionAvailable)
            {
                Debug.Log("Force load player data");
                UpdateSelected();

                for (int i = 0; i < selectedEntries.Count; i++)
                {
                    Player player = selectedEntries[i].Player;

                    if (player.IsRegistered)
                    {                       
                        // Delete local save so that it is downloaded from the server     
                        FileInfo playerSaveFile = PlayerHandler.GetPlayerFile(player.playerID);
                        if (playerSaveFile.Exists)
                        {
                            playerSaveFile.Delete();
                            // Refresh updates the cached FileInfo state, so Exists reads false
                            // after the delete.
                            playerSaveFile.Refresh();
                        }
                    }
                }
                // Closing with reload makes a showing player selector reload its players after the
                // deletions.
                Close(true);
            }
            else
            {
                MenuManager.Instance.ShowErrorDialog(null, "No server connection!", null);
            }
        }

        private void UpdateSelected()
        {
            selectedEntries.Clear();
            for (int i = 0; i < playerEntries.Count; i++)
            {
                AdoptablePlayerEntry entry = playerEntries[i];
                // Selection is read from each entry's toggle at the moment of the action.
                if (entry.toggle.isOn)            
                { 
                    selectedEntries.Add(entry);
                }
            }
        }
    }
}
