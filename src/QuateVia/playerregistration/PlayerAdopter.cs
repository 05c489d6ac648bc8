using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.playerregistration
{
    /// <summary>
    /// The dialog that offers the players made on this device without an account (the local
    /// user's players that are not registered) to the online user who logged in. The chosen
    /// players are registered on the server in the user's current group.
    /// </summary>
    public class PlayerAdopter : BaseMenu
    {
        public AdoptablePlayerEntry entryPrefab;
        public Transform entryContainer;

        private readonly List<AdoptablePlayerEntry> entries = new List<AdoptablePlayerEntry>();

        /// <summary>
        /// Opens the dialog when the local user has players that are not registered. When the
        /// online user has no players yet, every local player starts chosen.
        /// </summary>
        public static void OpenPlayerAdopterIfRequired(int onlinePlayerCount)
        {
            User user = UserHandler.Instance.CurrentUser;
            if (user == null || user.isLocal)
                return;

            List<Player> adoptable = GetAdoptablePlayers();
            if (adoptable.Count == 0)
                return;

            MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_ADOPTION, menu => {
                var adopter = menu.GetComponent<PlayerAdopter>();
                if (adopter != null)
                    adopter.Populate(adoptable, onlinePlayerCount == 0);
            });
        }

        /// <summary>
        /// The unregistered players of the local user's group.
        /// </summary>
        public static List<Player> GetAdoptablePlayers()
        {
            var adoptable = new List<Player>();
            PlayerGroup localGroup = User.LoadLocalUserPlayerGroup();
            if (localGroup == null)
                return adoptable;
            foreach (Player player in localGroup.iterablePlayers)
            {
                if (player != null && !player.IsRegistered && !player.IsTestPlayer)
                    adoptable.Add(player);
            }
            return adoptable;
        }

        public void Populate(List<Player> players, bool chooseAll)
        {
            foreach (var entry in entries)
            {
                if (entry != null)
                    Destroy(entry.gameObject);
            }
            entries.Clear();
            if (entryPrefab == null || entryContainer == null)
                return;

            foreach (Player player in players)
            {
                AdoptablePlayerEntry entry = Instantiate(entryPrefab, entryContainer, false);
                entry.Player = player;
                entry.toggle.isOn = chooseAll;
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Registers the chosen players in the user's current group and closes the dialog.
        /// </summary>
        public void AdoptSelected()
        {
            User user = UserHandler.Instance.CurrentUser;
            var groups = new List<long>();
            if (user != null && user.CurrentGroup != null)
                groups.Add(user.CurrentGroup.groupID);

            foreach (var entry in entries)
            {
                if (entry == null || !entry.toggle.isOn)
                    continue;
                Player player = entry.Player;
                player.LoadLocalData();
                PlayerHandler.RegisterLocalPlayer(player, player.playerID, player.ResearchCode, PlayerAdopted, new List<long>(groups));
            }
            MenuManager.Instance.CloseAllMenus();
        }

        private void PlayerAdopted(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID)
        {
            if (result == GraphoStatusCode.OK)
            {
                PlayerHandler.SendPlayerData(player, false, null);
                playerselector.PlayerSelector.ForcePlayersReload();
            }
            else
            {
                Debug.LogWarning("Adopting player " + oldPlayerID + " failed: " + result);
            }
        }
    }
}
