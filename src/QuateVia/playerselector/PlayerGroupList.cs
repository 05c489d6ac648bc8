using System.Collections.Generic;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Drop-down of the current user's player groups. Choosing a group makes it the user's current
    /// group and raises groupChanged with its ID; groupsAvailable tells whether there is more than
    /// one group to choose from.
    /// </summary>
    public class PlayerGroupList : MonoBehaviour
    {
        private static readonly List<PlayerGroupList> activeLists = new List<PlayerGroupList>();

        public TMP_Dropdown dropdown;
        public PlayerGroupChangedEvent groupChanged = new PlayerGroupChangedEvent();
        public PlayerGroupsAvailableEvent groupsAvailable = new PlayerGroupsAvailableEvent();

        private List<PlayerGroup> groups = new List<PlayerGroup>();
        private bool populating;

        /// <summary>
        /// Fills every list that is shown now, e.g. after the groups were loaded from the server.
        /// </summary>
        public static void PopulateListStatic()
        {
            foreach (var list in activeLists.ToArray())
            {
                list.PopulateList();
            }
        }

        private void OnEnable()
        {
            activeLists.Add(this);
            if (dropdown != null)
                dropdown.onValueChanged.AddListener(GroupSelected);
            PopulateList();
        }

        private void OnDisable()
        {
            activeLists.Remove(this);
            if (dropdown != null)
                dropdown.onValueChanged.RemoveListener(GroupSelected);
        }

        public void PopulateList()
        {
            User user = UserHandler.Instance != null ? UserHandler.Instance.CurrentUser : null;
            groups = user != null ? user.GetAllPlayerGroups() : new List<PlayerGroup>();
            if (dropdown != null)
            {
                populating = true;
                dropdown.ClearOptions();
                var names = new List<string>(groups.Count);
                int current = 0;
                for (int i = 0; i < groups.Count; i++)
                {
                    names.Add(groups[i].groupName);
                    if (user.CurrentGroup != null && groups[i].groupID == user.CurrentGroup.groupID)
                        current = i;
                }
                dropdown.AddOptions(names);
                dropdown.value = current;
                populating = false;
            }
            groupsAvailable.Invoke(groups.Count > 1);
        }

        private void GroupSelected(int index)
        {
            if (populating || index < 0 || index >= groups.Count)
                return;
            User user = UserHandler.Instance.CurrentUser;
            if (user == null)
                return;
            user.CurrentGroup = groups[index];
            groupChanged.Invoke(groups[index].groupID);
        }
    }
}
