/*
 * Runs the avatar customization step of new-player creation. It binds the shared
 * BasePlayerCreationForm.newPlayer to the avatar and the color choosers, copies the edited
 * settings back on Apply, and registers the player with the server. It then leaves for the module
 * stored in nextModule. Success and failure both end at the login screen, and failure first shows
 * an error dialog.
 */
using QuateVia.connection;
using Localization;
using QuateVia.playercreation;
using QuateVia.player;
using UnityEngine;
using QuateVia.camera;
using QuateVia.playerselector;

namespace QuateVia.avatar.customization
{
	public class PlayerAvatarCustomization : GameModule
	{
		public       PlayerAvatar playerAvatar;
		public       GameObject   applyButton;
		/// <summary>
		/// Static so that SetPreviousModule can set the destination before this module exists. A
		/// value of 0 means unset, and ExitModule treats it as LoginScreen.
		/// </summary>
		private static SceneName nextModule;

		public ColorChoosers colorChoosers;

		private void Awake()
		{
			if ( BasePlayerCreationForm.newPlayer == null )
			{
				Debug.LogError( "No player data!" );
			}

			colorChoosers.SetPlayer( BasePlayerCreationForm.newPlayer );
			playerAvatar.playerData = BasePlayerCreationForm.newPlayer;
			playerAvatar.playerAvatarSettings = BasePlayerCreationForm.newPlayer.avatarSettings;
			// We usually just leave avatars disabled (inactive) and
			// rely on their behaviors to modify the rest for us
			this.playerAvatar.gameObject.SetActive( true );
		}

		// when creating a new player, no avatar scaling should occur
		public override bool OnAvatarScale( ref Vector3 scaleMul, AvatarBodyPart bodyPart )
		{
			return false;
		}

		public override bool ExitModule()
		{
			DisableGUIButtons();

			if ( nextModule == 0 )
				nextModule = SceneName.LoginScreen;

			// Going back to login discards the unfinished player.
			if ( nextModule == SceneName.LoginScreen )
				BasePlayerCreationForm.newPlayer = null;

			Game.Instance.ActivateModule( nextModule );
			return true;
		}

		internal void CreatePlayer()
		{
			// enabled guards against registering twice and is set back to true only when
			// registration fails.
			if ( !enabled )
				return;

			enabled = false;

			var currentGroup = user.UserHandler.Instance.CurrentUser.CurrentGroup;
			// Adds the current group once, and only when it is not the default group and
			// ShouldSelectCurrentGroup is set.
			if ( NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup && !currentGroup.isDefault && !BasePlayerCreationForm.SelectedGroupsForNewPlayer.Contains( currentGroup.groupID ) )
			{
				BasePlayerCreationForm.SelectedGroupsForNewPlayer.Add( currentGroup.groupID );
			}

			if ( Game.IsDebugBuild )
			{
				Debug.Log( "Registering new player with following groups (+ default):" );
				BasePlayerCreationForm.SelectedGroupsForNewPlayer.PrintList( " , " );
			}

			PlayerHandler.RegisterNewPlayer(
				BasePlayerCreationForm.newPlayer,
				BasePlayerCreationForm.SelectedGroupsForNewPlayer,
				RegisterPlayerCallback );
		}

		public void RegisterPlayerCallback( GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID )
		{
			if ( result == GraphoStatusCode.OK )
			{
				Debug.Log( "Player registered: " + result );
				var latestPlayers = PlayerSelector.LoadLatestPlayersFile();
				// Puts the new player's ID first in the latest-players file.
				latestPlayers.Insert( 0, newPlayerID );
				PlayerSelector.SaveLatestPlayersFile( latestPlayers );

				PlayerSelector.highlightNewPlayer = true;

				BasePlayerCreationForm.newPlayer = null;
				BasePlayerCreationForm.SelectedGroupsForNewPlayer.Clear();

				nextModule = SceneName.LoginScreen;

				ExitModule();
			}
			else
			{
				Debug.LogWarning( "Failed to create player " + result );

				enabled = true;
				nextModule = SceneName.LoginScreen;
				// Hides the choosers while the error dialog is showing, and closing that dialog
				// exits to login.
				colorChoosers.gameObject.SetActive( false );

				MenuManager.Instance.ShowErrorDialog( null, Language.Get( "playerCreationFailed", "Servers" ) + " " + result, () => ExitModule() );
			}
		}

		public static void SetPreviousModule( SceneName previousModule )
		{
			PlayerAvatarCustomization.nextModule = previousModule;
		}

		internal void Apply()
		{
			// Copies the edited avatar settings into newPlayer before registering it.
			BasePlayerCreationForm.newPlayer.avatarSettings = playerAvatar.playerAvatarSettings;
			CreatePlayer();
		}
	}
}
