/*
 * Base for share menus: after a share is accepted, it refreshes whichever player list exists in
 * the scene and shows a confirmation dialog. OnShowMenu caches the PlayerSelector and
 * PlayerManager found in the scene. The menu must be shown before HandleShareAccepted runs;
 * otherwise both references are null and only an error is logged.
 */
using QuateVia.connection;
using QuateVia.playerselector;
using QuateVia.user;
using UnityEngine;
using Localization;

namespace QuateVia.ui.menus
{
    public class ShareBaseMenu : BaseMenu
    {
        PlayerSelector plSelector;
        PlayerManager plManager;

        internal override void OnShowMenu()
        {
            // Lookups run only while the cached reference is null, so each is found once per menu
            // instance.
            if (plSelector == null) plSelector = FindObjectOfType<PlayerSelector>();
            if (plManager == null) plManager = FindObjectOfType<PlayerManager>();
        }

        protected void HandleShareAccepted(bool accepted)
        {
            // A declined share does nothing at all.
            if (accepted)
            {
                if (plManager == null && plSelector == null)
                {
                    Debug.LogError("This shouldn't happen, but of course it did: share was accepted but neither PlayerSelector nor PlayerManager was found!");
                }
                else
                {
                    // The PlayerSelector takes priority; the PlayerManager is refreshed only when
                    // no selector was found.
                    if (plSelector != null)
                    {
                        print("SHARE ACCEPTED, about to refresh player selector..");
                        plSelector.StartUpdatePlayerGroupsFromServer(null, 0);
                    }
                    else if (plManager != null)
                    {
                        print("SHARE ACCEPTED, about to refresh player manager..");
                        // Two queued network calls run in a chain. The first fetches groups and
                        // players and repopulates the group list. The second is queued from inside
                        // that callback, so it starts only after the groups arrive, then updates
                        // player profiles and reselects the current group. If either step fails, a
                        // full player reload is forced instead.
                        GameServer.Instance.QueueNetworkCall(() => {
                            GameServer.Instance.GetGroupsAndPlayers((groupsResult, statusByte, players, groupNames) => {
                                if (groupsResult == GraphoStatusCode.OK) {
                                    plManager.playerGroupList.PopulateList();
                                    GameServer.Instance.QueueNetworkCall(() => {
                                        GameServer.Instance.UpdatePlayerProfiles(players, (result, updatedPlayers) => {
                                            if (result == GraphoStatusCode.OK) {
                                                plManager.OnPlayerGroupChanged(UserHandler.Instance.CurrentUser.CurrentGroup.groupID);
                                            } else {
                                                PlayerSelector.ForcePlayersReload();
                                            }
                                        });
                                    }, 10d);
                                } else {
                                    PlayerSelector.ForcePlayersReload();
                                }
                            });
                        }, 10d);
                    }
                    // The dialog opens as soon as the refresh starts, without waiting for the
                    // network results.
                    MenuManager.Instance.ShowMessageDialog(Language.Get("sharing_shareAcceptedTitle"), Language.Get("sharing_shareAccepted"));
                }
            }
        }
    }

}
