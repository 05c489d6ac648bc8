/*
 * Lists the current user's player groups as toggles and applies the choices in one of two modes.
 * In new-player mode it only records the chosen group IDs in SelectedGroups and returns. In
 * assignment mode it adds or removes the selected players in each changed group, saves each group,
 * and queues a server update for it. OnShowMenu rebuilds the entries list from a template child,
 * and toggle changes mark entries and set isDirty. AssignPlayerGroups consumes that state, and
 * UpdateGroupsCallback counts server replies against the filtered entries before closing.
 */
using System;
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.ui.menus
{
	/// <summary>
	/// UI for assigning player to groups. Design allows to have this used also for new player creation and multiple player assignment.
	/// Also contains UI for creating a new group and YES/NO logic for checking if that's what user wants.
	/// </summary>
	public class PlayerGroupAssignDialog : BaseMenu
	{
		public enum GroupDialogType
		{
			PlayerGroupAssignment,
			NewPlayerGroupAssignment
		}

		/// <summary>A list of selected players. This is used for checking if any player in
		/// the selected players list is a member of the group in group entry.</summary>
		public List<long> SelectedPlayers { get; set; }
		/// <summary>
		/// In new-player mode this list is read to preselect toggles, then cleared and refilled on
		/// assign, so it must be non-null by then.
		/// </summary>
		public List<long> SelectedGroups { get; set; }


		[SerializeField]
		GameObject groupItemModel;
		[SerializeField]
		RectTransform groupsListContents;

		[Header( "Group assignment" )]
		[SerializeField]
		Button assignGroupsButton;
		[SerializeField]
		Button newGroupButton;
		[SerializeField]
		GameObject assignmentInfoText;
		[SerializeField]
		GameObject newPlayerInfoText;

		/// <summary>
		/// Set by any toggle change and reset on each repopulate; while false, assignment mode
		/// closes without saving.
		/// </summary>
		bool isDirty;
		/// <summary>
		/// Counts server replies, successful or not, and is compared with entries.Count after
		/// filtering.
		/// </summary>
		int groupsUpdated;
		int groupsWithErrors;
		CanvasGroup canvasGroup;

		private bool showDefaultGroup = true;
		public bool ShowDefaultGroup {
			get { 
				return showDefaultGroup; 
			}
			set {
				showDefaultGroup = value;
			}
		}

		public GroupDialogType DialogPurpose { get; set; }

		public bool ShouldSelectCurrentGroup { get; set; }

		public QuateVia.DefaultDelegate OnPlayerGroupsAssigned { get; set; }

		public PlayerManager Manager { get; set; }

		List<PlayerGroupUIEntry> entries = new List<PlayerGroupUIEntry>();

		private void Awake()
		{
			// The CanvasGroup lets the whole dialog be made non-interactive while server updates
			// are pending.
			this.canvasGroup = this.gameObject.AddOrGetComponent<CanvasGroup>();
		}

		internal override void OnShowMenu()
		{
			base.OnShowMenu();

			PopulateGroups();

			newPlayerInfoText.SetActive( this.DialogPurpose == GroupDialogType.NewPlayerGroupAssignment );

			this.assignGroupsButton.gameObject.SetActive( true );
			this.newGroupButton.gameObject.SetActive( true );

			this.assignmentInfoText.SetActive( this.DialogPurpose == GroupDialogType.PlayerGroupAssignment );
		}

		internal override void OnLeavingMenus()
		{
			base.OnLeavingMenus();

			entries.Clear();
			this.SelectedPlayers = null;
		}

		private void PopulateGroups()
		{
			canvasGroup.interactable = true;

			// Counting down keeps the indices of children not yet visited valid as each one is
			// destroyed.
			for (int i = this.groupsListContents.childCount-1; i >0 ; i--)// skip 0th = model
			{
				GameObject.DestroyImmediate( this.groupsListContents.GetChild( i ).gameObject );
			}

			// The template is active while it is cloned so the clones start active; it is hidden
			// again once the list is built.
			groupItemModel.SetActive( true );

			// Assignment mode needs at least one selected player, because AddGroup counts
			// membership over SelectedPlayers.
			if (this.DialogPurpose == GroupDialogType.PlayerGroupAssignment && (SelectedPlayers == null || SelectedPlayers.Count <= 0))
			{
				Debug.LogError( "Tried to show player group assignment dialog with no SelectedPlayers set!" );
				this.groupItemModel.SetActive( false );
				return;
			}

			this.isDirty = false;

			entries.Clear();

			if (this.ShowDefaultGroup)
			{
				PlayerGroup defaultGroup = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
				AddGroup( defaultGroup );
			}

			List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();

			// sort by name
			groups.Sort( ( PlayerGroup a, PlayerGroup b ) =>
			{
				return a.groupName.CompareTo( b.groupName );
			} );

			foreach (PlayerGroup group in groups)
			{
				if (group.isArchived)
					continue;

				// never include default group on top, it is always added first
				if (group.isDefault)
					continue;

				AddGroup( group );
			}

			groupItemModel.SetActive( false );
		}

		private void AddGroup( PlayerGroup group )
		{
			GameObject entryObj = GameObject.Instantiate( groupItemModel );
			PlayerGroupUIEntry entry = entryObj.GetComponent<PlayerGroupUIEntry>();
			entry.Group = group;
			entry.SelectionChanged = false;
			if (group.isDefault)
			{
				entry.groupName.text = Language.Get( "playerGroups_defaultGroupName" );
			}
			else
			{
				entry.groupName.text = group.groupName;
			}

			entry.infoText.gameObject.SetActive( false );
			var toggle = entry.toggle;

			if (DialogPurpose == GroupDialogType.PlayerGroupAssignment)
			{
				// For example, with 3 selected players of whom 2 are in the group, the toggle is
				// off with a mixed mark and the info text is formatted with 2 and 3.
				int containedCount = 0;
				for (int i = 0; i < this.SelectedPlayers.Count; i++)
				{
					long playerId = this.SelectedPlayers[i];
					if (group.ContainsPlayerID( playerId ))
					{
						containedCount++;
					}
				}

				if (containedCount == 0)
				{
					toggle.isOn = false;
					toggle.ShowMixedValue = false;
				}
				else if (containedCount < this.SelectedPlayers.Count)
				{
					toggle.isOn = false;
					toggle.ShowMixedValue = true;

					entry.infoText.text = String.Format( Language.Get( "playerGroups_playerCountInfo" ), containedCount, this.SelectedPlayers.Count );
					entry.infoText.gameObject.SetActive( true );
				}
				else
				{
					toggle.isOn = true;
					toggle.ShowMixedValue = false;
				}
			}
			else
			{
				// Outside assignment mode the toggle shows no membership, only the group's size,
				// and the default group is locked.
				if (group.count > 0)
				{
					entry.infoText.text = String.Format( Language.Get( "playerGroups_playerCountInfoSimple" ), group.count );
					entry.infoText.gameObject.SetActive( true );
				}

				toggle.isOn = false;
				toggle.ShowMixedValue = false;

				if (group.isDefault)
				{
					toggle.interactable = false;
				}

				if (DialogPurpose == GroupDialogType.NewPlayerGroupAssignment)
				{
					if (group.isDefault)
					{
						toggle.isOn = true;
					}
					else
					{
						if (this.SelectedGroups != null && this.SelectedGroups.Contains( group.groupID ))
						{
							toggle.isOn = true;
						}
						else
						{
							toggle.isOn = false;
						}

						// The current group is switched on even if it is missing from
						// SelectedGroups.
						if (this.ShouldSelectCurrentGroup && UserHandler.Instance.CurrentUser.CurrentGroup.groupID == group.groupID)
						{
							toggle.isOn = true;
						}
					}
				}
			}

			// The listener is added after the initial isOn values are set, so setting up the
			// toggles does not mark them changed or make the dialog dirty.
			toggle.onValueChanged.AddListener( (bool selected) =>
			{
				GroupSelected( entry );
			} );

			entryObj.transform.SetParent( this.groupsListContents, false );
			this.entries.Add( entry );
		}

		private void GroupSelected( PlayerGroupUIEntry entry )
		{
			// A click turns a mixed entry into a definite on or off choice, so
			// FilterUnchangedEntries keeps it.
			if (entry.toggle.ShowMixedValue)
				entry.toggle.ShowMixedValue = false;

			this.isDirty = true;
			entry.SelectionChanged = true;
		}

		public void CreateNewGroup()
		{
			if(Manager != null)
			{
				this.Manager.CreateNewPlayerGroup();
			}
			else
			{
				MenuManager.Instance.SwitchMenu( "NewPlayerGroupDialog" );
			}
			
		}

		public void AssignPlayerGroups()
		{
			// Nothing is saved here: the non-default groups that are switched on become
			// SelectedGroups, and the callback runs once and is cleared.
			if (DialogPurpose == GroupDialogType.NewPlayerGroupAssignment)
			{
				this.ShouldSelectCurrentGroup = false;
				NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup = false;

				SelectedGroups.Clear();

				foreach (var entry in this.entries)
				{
					if (entry.Group.isDefault)
						continue;

					if (entry.toggle.isOn)
					{
						if(Game.IsDebugBuild)
							Debug.Log( " - selected group " + entry.groupName.text + ", " + entry.Group.groupID );
						this.SelectedGroups.Add( entry.Group.groupID );
					}
				}

				if (this.OnPlayerGroupsAssigned != null)
				{
					this.OnPlayerGroupsAssigned();
					this.OnPlayerGroupsAssigned = null;
				}

				this.BackToPreviousMenu();

				return;
			}

			if (this.isDirty == false)
			{
				if (Game.IsDebugBuild)
					Debug.Log( "No changes made to groups." );
				this.BackToPreviousMenu();

				return;
			}
			// Interaction stays disabled until the list is rebuilt, so the user cannot start a
			// second round of updates.
			canvasGroup.interactable = false;

			if (DialogPurpose == GroupDialogType.PlayerGroupAssignment)
			{
				// Keeps only the entries the user toggled that no longer show a mixed value. This
				// makes entries.Count equal the number of server calls queued below.
				FilterUnchangedEntries();
			}

			// If every entry was filtered out, no calls are queued and the dialog simply closes.
			if (this.entries.Count > 0)
			{
				if (DialogPurpose == GroupDialogType.PlayerGroupAssignment)
				{
					ProgressDialogUI.ShowProgressDialog( Language.Get( "playerGroups_progressUpdatingGroups" ), true, false );

					this.groupsUpdated = 0;
					this.groupsWithErrors = 0;

					foreach (var entry in this.entries)
					{
						// On means every selected player who is not yet a member is added; off
						// means every selected player is removed.
						if (entry.toggle.isOn)
						{
							// add players in list to this group
							foreach (var playerId in SelectedPlayers)
							{
								if (!entry.Group.ContainsPlayerID( playerId ))
								{
									entry.Group.AddPlayer( UserHandler.Instance.CurrentUser.GetPlayer( playerId ) );
								}
							}
						}
						else
						{
							// remove players in list from this group
							foreach (var playerId in SelectedPlayers)
							{
								entry.Group.RemovePlayer( playerId );
							}
						}

						entry.Group.SaveToFile();

						// Each iteration has its own entry variable, so each queued call updates
						// its own group.
						GameServer.Instance.QueueNetworkCall( () =>
						{
							GameServer.Instance.UpdatePlayerGroup( entry.Group, UpdateGroupsCallback );
						}, 10d );
					}
				}
			}
			else
			{
				this.BackToPreviousMenu();
			}
		}

		private void FilterUnchangedEntries()
		{
			// Iterating backwards lets RemoveAt run without skipping the element that shifts into
			// the freed index.
			for (int i = this.entries.Count - 1; i >= 0; i--)
			{
				var entry = this.entries[i];
				if (!entry.SelectionChanged || entry.toggle.ShowMixedValue)
				{
					if (Game.IsDebugBuild)
						Debug.Log( " - no changes for group " + entry.Group.groupName );
					this.entries.RemoveAt( i );
				}
			}
		}

		private void UpdateGroupsCallback( GraphoStatusCode result, PlayerGroup group )
		{
			this.groupsUpdated++;

			if (result != GraphoStatusCode.OK)
			{
				Debug.LogError( "Failed to update player group " + group.groupName + "," + group.groupID + " on the server: " + result );
				this.groupsWithErrors++;
			}
			else
			{
				Debug.Log( " - Updated group " + group.groupName + ", " + this.groupsUpdated + "/" + this.entries.Count );
			}

			// With 3 queued groups, the third reply finishes the process whether or not any reply
			// failed.
			if (this.groupsUpdated >= this.entries.Count)
			{
				if (this.OnPlayerGroupsAssigned != null)
				{
					this.OnPlayerGroupsAssigned();
					this.OnPlayerGroupsAssigned = null;
				}

				ProgressDialogUI.CloseProgressDialog();

				BackToPreviousMenu();
				Debug.Log( "All groups updated, errors: " + this.groupsWithErrors );

				// The current group is reloaded so the in-memory CurrentGroup reflects the
				// membership changes just saved.
				PlayerGroup currentGroup = UserHandler.Instance.CurrentUser.LoadPlayerGroup( UserHandler.Instance.CurrentUser.CurrentGroup.groupID );
				UserHandler.Instance.CurrentUser.CurrentGroup = currentGroup;

				if (Manager != null)
				{
					Manager.OnPlayerGroupChanged( currentGroup.groupID );
				}

				if (this.groupsWithErrors > 0)
				{
					// Failures are reported once in total, after all replies have arrived, not
					// once per group.
					MenuManager.Instance.ShowErrorDialog( Language.Get( "playerGroups_error" ), Language.Get( "playerGroups_errorUpdatingGroups" ) );
				}
			}
		}

		private void Update()
		{
			// Checked every frame, so assigning is possible only while a server connection is
			// available.
			this.assignGroupsButton.interactable = GameServer.ConnectionAvailable;
		}
	}
}
