/*
 * Registers a set of text commands in a case-insensitive dictionary keyed by command name, and
 * sends console input lines to them. ParseCommand splits a line at its first space into a name and
 * an optional parameter string. It looks the name up and returns the string produced by that
 * command's Execute, which the caller displays. AutoCompleteCommand completes a partial name
 * against the same dictionary. Most commands read or write the current player's progress, switch
 * scenes through Game, or toggle runtime settings; some are registered only in debug builds or
 * when dimension settings are active.
 */
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.player;
using QuateVia.user;
using QuateVia.game;
using QuateVia.playerselector;
using QuateVia;

namespace QuateVia.debug
{

	public class ConsoleCommands
	{
		/// <summary>
		/// Contract for every console command: commandName is both its dictionary key and what the
		/// user types, info is the help text that list prints, and Execute receives everything
		/// after the first space (null when there is none) and returns the text to display.
		/// </summary>
		abstract class BaseCommand
		{
			public abstract string commandName {	get;	}
			public abstract string info {	get;	}		

			public abstract string Execute(string commandParams);
		}

		class AllPetsCommand : BaseCommand
		{
			public override string commandName { get { return "allPets"; } }
			public override string info { get { return "Gives all the pets to the player"; } }
			public AllPetsCommand() {}

			/// <summary>
			/// Loads the inventory setting, using a fresh PlayerInventory when none is stored. It
			/// adds each pet card from the filtered card list that the player does not already own,
			/// then stores the inventory back with SetSetting and refreshes avatar button
			/// availability.
			/// </summary>
			public override string Execute(string commandParams)
			{
				PlayerProgress playerprogress = QuateVia.player.PlayerHandler.CurrentPlayer.progress;
				PlayerInventory inventory = playerprogress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				List<CardInfo> infoList = new List<CardInfo>();
				QuateVia.game.CardsMap.Instance.GetFilteredCardInfoList(ref infoList);
				for (int i=0; i<infoList.Count; i++)
				{
					CardInfo info = infoList[i];
					if (info.cardCategory == CardCategory.PETS && !inventory.HasCard(info.prefabID))
						inventory.AddCard(info);
				}
				playerprogress.SetSetting(ProgressID.playerInventory, inventory);
				AvatarButtonManager.UpdateButtonsAvailability();
				return "All pets added to player inventory";
			}
		}

		class AllCardsCommand : BaseCommand
		{
			public override string commandName { get { return "allCards"; } }
			public override string info { get { return "Gives all the cards to the player"; } }
			public AllCardsCommand() {}

			/// <summary>
			/// Unlike allPets, this adds every card in the filtered list, with no category filter
			/// and no HasCard check.
			/// </summary>
			public override string Execute(string commandParams)
			{
				PlayerProgress playerprogress = QuateVia.player.PlayerHandler.CurrentPlayer.progress;
				PlayerInventory inventory = playerprogress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				List<CardInfo> infoList = new List<CardInfo>();
				QuateVia.game.CardsMap.Instance.GetFilteredCardInfoList(ref infoList);
				for (int i=0; i<infoList.Count; i++)
				{
					inventory.AddCard(infoList[i]);
				}
				playerprogress.SetSetting(ProgressID.playerInventory, inventory);
				AvatarButtonManager.UpdateButtonsAvailability();
				return "All items added to player inventory";
			}
		}

		class GiveCardCommand : BaseCommand
		{
			public override string commandName { get { return "giveCard"; } }
			public override string info { get { return "[int/string](+)\n\tGives specified cards (list of ids or names) to the player"; } }
			public GiveCardCommand() {}

			public override string Execute(string commandParams)
			{
				if( string.IsNullOrEmpty(commandParams) )
					return "No parameters";

				PlayerProgress playerprogress = QuateVia.player.PlayerHandler.CurrentPlayer.progress;
				PlayerInventory inventory = playerprogress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				// Splits on spaces and commas, so "12,34 Foo" yields three tokens. A token that
				// parses to a nonzero int is looked up by id; any other token, including "0" or a
				// failed parse that leaves intParam at 0, is looked up by name.
				string[] split = commandParams.Split(new char[]{' ', ','});
				foreach(string command in split)
				{
					int intParam = 0;
					Int32.TryParse(command, out intParam);
					CardInfo info;
					if(intParam != 0)
						info = QuateVia.game.CardsMap.Instance.GetCardInfo(intParam);
					else
						info = QuateVia.game.CardsMap.Instance.FindCardInfoByName(command);
					// A prefabID of 0 is taken as no card found, and that token is skipped without
					// any message.
					if(info.prefabID != 0)
						inventory.AddCard(info);
				}
				// The inventory is stored even if no token matched, and the returned message does
				// not say which cards were added.
				playerprogress.SetSetting(ProgressID.playerInventory, inventory);
				return "Added cards to player inventory";
			}
		}

		class DeletePlayerCommand : BaseCommand
		{
			public override string commandName { get { return "deletePlayer"; } }
			public override string info { get { return "Delete a player (by ID)"; } }
			public DeletePlayerCommand() {}

			public override string Execute(string commandParams)
			{
				// Deleting is limited to the two player-management scenes, compared by scene name
				// against the SceneName enum names.
				string sceneName = SceneManager.GetActiveScene().name;
				if( sceneName != SceneName.PlayerSelector.ToString() &&
					sceneName != SceneName.PlayerManager.ToString() )
					return "Deleting players only available in PlayerSelector/PlayerManager!";

				long playerID;
				// A failed parse leaves playerID at 0, so non-numeric input such as a player name
				// falls through to the lookup by name, while "42" is looked up as ID 42.
				Int64.TryParse(commandParams, out playerID);
				Player player = null;
				if(playerID != 0)
					player = QuateVia.user.UserHandler.Instance.CurrentUser.GetPlayer(playerID);
				else
					player = QuateVia.user.UserHandler.Instance.CurrentUser.GetPlayer(commandParams);

				if(player == null)
					return "Could not find player " + commandParams;

				PlayerHandler.DeletePlayer(player);

				// The message is built from the player object after DeletePlayer has run, reading
				// the ID and name that object still holds.
				return "Deleted player " + player.playerID + " - " + player.playerName;
			}
		}

		class FPSCommand : BaseCommand
		{
			public override string commandName { get { return "fps"; } }
			public override string info { get { return "Toggle FPS info"; } }
			public FPSCommand() {}

			public override string Execute(string commandParams)
			{
				// Searches the persistent object's children for DebugCommands; when none is found
				// nothing is toggled, but the same message is still returned.
				DebugCommands debugCommands = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands> ();
				if (debugCommands != null)
					debugCommands.ToggleFPSMeter ();

				return "FPS info toggled";
			}
		}

		class AddSessionTimeCommand : BaseCommand
		{
			public override string commandName { get { return "addSessionTime"; } }
			public override string info { get { return "Add player session time (sec)"; } }
			public AddSessionTimeCommand() {}

			public override string Execute(string commandParams)
			{
				// double.Parse throws on null or non-numeric input, so this command has no usage
				// text. Seconds are converted to milliseconds by truncation: "1.5" gives 1500,
				// "0.0004" gives 0.
				double addedTime = double.Parse(commandParams);
				long timeMilliseconds = (long)(addedTime * 1000.0);
				// The same amount is added to both the per-level and the whole-session play time.
				PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime (timeMilliseconds);
				PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime (timeMilliseconds);

				return string.Format ("Increased player's session play time by {0:0.0} seconds", addedTime);
			}
		}

		class TestRobotCommand : BaseCommand
		{
			public override string commandName { get { return "robot"; } }
			public override string info { get { return "Toggle test robot"; } }
			public TestRobotCommand() {}

			public override string Execute(string commandParams)
			{
				// ToggleTestRobot returns the new state, and that state picks the message.
				bool enabled = Ekapeli.EkapeliInstance.ToggleTestRobot();
				if( enabled )
					return "Test robot enabled";
				return "Test robot disabled";
			}
		}

		class TestPlayerCommand : BaseCommand
		{
			public override string commandName { get { return "testPlayer"; } }
			public override string info { get { return "Play with test player"; } }
			public TestPlayerCommand() {}

			public override string Execute(string commandParams)
			{
				if( SceneManager.GetActiveScene().name != SceneName.PlayerSelector.ToString() )
					return "Starting test player only available in PlayerSelector!";
				
				GameModule.FindModule<PlayerSelector>().StartTestPlayer();
				return "Playing with test player";
			}
		}
			
		class SoundTestCommand : BaseCommand
		{
			public override string commandName { get { return "soundTest"; } }
			public override string info { get { return "Listen to the game sounds"; } }
			public SoundTestCommand() {}

			public override string Execute(string commandParams)
			{
				if( SceneManager.GetActiveScene().name != SceneName.PlayerSelector.ToString() )
					return "Sound test only available in PlayerSelector!";
				
				Game.Instance.ActivateModule(SceneName.SoundTest);
				return "Loading sound test scene";
			}
		}

		class AddCoinsCommand : BaseCommand
		{
			public override string commandName { get { return "addCoins"; } }
			public override string info { get { return "Add n amount of silver coins"; } }
			public AddCoinsCommand() {}

			public override string Execute(string commandParams)
			{
				int addedCoins = 0;
				// Negative numbers parse too and go straight to ChangeCoinCount. Anything that is
				// not an Int32, including an empty or missing parameter, prints the usage text.
				if(Int32.TryParse(commandParams, out addedCoins))
				{
					PlayerProgress playerprogress = QuateVia.player.PlayerHandler.CurrentPlayer.progress;
					playerprogress.ChangeCoinCount(addedCoins);
					return string.Format("Player coint count: {0}",playerprogress.CoinCount);
				}
				else
				return "Usage:\n\taddCoins [COIN_COUNT]\nOptions:\n\tCOIN_COUNT\tThe amount of silver coins.";
			}
		}

		/// <summary>
		/// https://unity3d.com/learn/tutorials/topics/performance-optimization/optimizing-garbage-collection-unity-games?playlist=17117
		/// </summary>
		class VSyncCommand : BaseCommand
		{
			public override string commandName { get { return "vSync"; } }
			public override string info { get { return "Turn vSync (on) or (off)"; } }
			public VSyncCommand() {}

			public override string Execute(string commandParams)
			{
				// With no parameter it only reports the stored LocalSettingsManager flag, not
				// QualitySettings.vSyncCount. "on" and "off" are matched ignoring case and set
				// both the stored flag and vSyncCount (1 syncs to every vertical blank, 0 turns
				// sync off); any other word prints usage.
				if (string.IsNullOrEmpty (commandParams))
					return string.Format ("vSync is {0}", (QuateVia.files.LocalSettingsManager.Instance.VSyncEnabled ? "<color=green>on</color>" : "<color=red>off</color>"));
				else if ("on".Equals (commandParams, StringComparison.OrdinalIgnoreCase)) {
					QuateVia.files.LocalSettingsManager.Instance.VSyncEnabled = true;
					QualitySettings.vSyncCount = 1;
					return "vSync <color=green>on</color>";
				}
				else if ("off".Equals (commandParams, StringComparison.OrdinalIgnoreCase)) {
					QuateVia.files.LocalSettingsManager.Instance.VSyncEnabled = false;
					QualitySettings.vSyncCount = 0;
					return "vSync <color=red>off</color>";
				}
				return "Usage:\n\tvSync [on]|[off]";
			}
		}

		class DimensionVisualizerCommand : BaseCommand
		{
			public override string commandName { get { return "dimensionVisualizer"; } }
			public override string info { get { return "Show dimension adaptation visualizer"; } }
			public DimensionVisualizerCommand() {}

			public override string Execute(string commandParams)
			{
				// Opens the menu by its string name, passing no extra data.
				MenuManager.Instance.SwitchMenu ("DimensionKnowledge", null);
				return "Menu opened";
			}
		}

		class StartSceneCommand : BaseCommand
		{
			public override string commandName { get { return "startScene"; } }
			public override string info { get { return "Start a scene, param: sceneName"; } }
			public StartSceneCommand() {}

			public override string Execute(string commandParams)
			{
				// Enum.Parse is case-sensitive and throws for null or for names not in SceneName,
				// so only exact enum names such as those printed by "list scenes" work. "none"
				// parses but is refused just below.
				SceneName activateScene = (SceneName)System.Enum.Parse(typeof(SceneName), commandParams);
				if (activateScene == SceneName.none)
					return "Cannot load scene 'none'.";

				Game.Instance.ActivateModule (activateScene);
				return "Loading scene " + activateScene;
			}
		}

		class ListCommand : BaseCommand
		{
			/// <summary>
			/// Selects which listing Execute produces; the parameter word must match one of these
			/// names exactly, because it goes through Enum.Parse.
			/// </summary>
			public enum ListParams {listCommands, players, cards, scenes};
			private Dictionary<string, BaseCommand> commands;

			/// <summary>
			/// Keeps a reference to the shared registry rather than a copy, so commands added after
			/// this one still appear in its output.
			/// </summary>
			public ListCommand(Dictionary<string, BaseCommand> commands) 
			{
				this.commands = commands;
			}
			public override string commandName { get { return "list"; } }
			public override string info { get { return "[string] List available commands.\n\tList only commands starting with str with $str.\n\tParams: players, cards, scenes."; } }

			public override string Execute(string commandParamsStr)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("Available commands:");
				string startsWith = null;
				string[] commandParams = null;
				ListParams listParams = ListParams.listCommands;
				// Parameter forms: none lists all commands, "$al" lists commands whose names start
				// with "al", "cards" picks a listing, and "$al cards" pairs a prefix with a
				// listing, though the prefix only filters the command listing. Extra words return
				// an error, and an unknown listing word makes Enum.Parse throw.
				if (!(string.IsNullOrEmpty (commandParamsStr))) {
					commandParams = commandParamsStr.Split (new char[]{ ' ' });
					if (commandParams [0].StartsWith ("$")) {
						startsWith = commandParams [0].Substring (1);
					}
					
					bool hasStartsWith = startsWith != null;
					if (commandParams.Length >= 1) {
						string onlyCommandParam = null;
						if (!hasStartsWith) {
							if (commandParams.Length > 1)
								return "Max 1 parameter allowed with optional search limit";
							onlyCommandParam = commandParams [0];
						} else if (commandParams.Length > 1) {
							if (commandParams.Length > 2)
								return "Max 1 parameter allowed with optional search limit";
							onlyCommandParam = commandParams [1];
						}
						if (onlyCommandParam != null)
							listParams = (ListParams)Enum.Parse (typeof(ListParams), onlyCommandParam);
					}
				}

				switch (listParams) {
				case ListParams.listCommands:
					{
						foreach (BaseCommand command in commands.Values) {
							// The prefix test calls StartsWith with no comparison argument, so it
							// is case-sensitive, unlike the dictionary lookup.
							if (startsWith != null && !command.commandName.StartsWith (startsWith))
								continue;
							sb.Append (command.commandName);
							sb.Append (" - ");
							sb.Append (command.info);
							sb.Append ("\n");
						}
					}
					break;
				case ListParams.players:
					{
						// Lists the current user's current group as "ID - name" lines, giving
						// values that deletePlayer accepts.
						var players = UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers;
						foreach (Player player in players) {
							sb.Append (player.playerID);
							sb.Append (" - ");
							sb.Append (player.playerName);
							sb.Append ("\n");
						}
						return sb.ToString ();
					}
				case ListParams.scenes:
					{
						// Every SceneName value is listed, including none, which startScene
						// refuses.
						SceneName[] scenes = (SceneName[])Enum.GetValues (typeof(SceneName));
						foreach (SceneName scene in scenes) {
							sb.AppendLine (scene.ToString ());
						}
					}
					break;
				case ListParams.cards:
					{
						List<CardInfo> infoList = new List<CardInfo> ();
						// Uses the same filtered card list as allCards, printed as "name - id", so
						// either value can be given to giveCard.
						QuateVia.game.CardsMap.Instance.GetFilteredCardInfoList (ref infoList);
						for (int i = 0; i < infoList.Count; i++) {
							CardInfo info = infoList [i];
							sb.Append (info.name);
							sb.Append (" - ");
							sb.Append (info.prefabID);
							sb.Append ("\n");
						}
					} break;
				}
				return sb.ToString();
			}
		}
			
		class StartAnalysisCommand : BaseCommand
		{
			public override string commandName { get { return "startAnalysis"; } }
			public override string info { get { return "Start an analysis tool"; } }
			public StartAnalysisCommand() {}

			public override string Execute(string commandParams)
			{
				Game.Instance.ActivateModule (SceneName.Analysis);
				return "Loading analysis scene";
			}
		}

		class ExitCommand : BaseCommand
		{
			public override string commandName { get { return "exit"; } }
			public override string info { get { return "Exits the console"; } }
			/// <summary>
			/// Supplied by the console's owner; the command just runs it and knows nothing of how
			/// the console closes.
			/// </summary>
			private QuateVia.DefaultDelegate exitDelegate;

			public ExitCommand(QuateVia.DefaultDelegate exitDelegate) 
			{
				this.exitDelegate = exitDelegate;
			}

			public override string Execute(string commandParams)
			{
				exitDelegate.Invoke ();
				return "Exit";
			}
		}

		/// <summary>
		/// Builds the registry at construction, so ParseCommand and AutoCompleteCommand can be used
		/// right after the constructor returns.
		/// </summary>
		public ConsoleCommands (QuateVia.DefaultDelegate exitDelegate) 
		{
			AddCommands (exitDelegate);
		}
			
		private void AddCommands(QuateVia.DefaultDelegate exitDelegate) 
		{
			/*
			 * Case insensitive dictionary descriptive tutorial: http://www.dotnetfunda.com/articles/show/189/case-insensitive-dictionary-in-net
			 */
			commands = new Dictionary<string, BaseCommand>(StringComparer.InvariantCultureIgnoreCase);

			// list receives the dictionary before the other commands are added; because it holds
			// the reference, it still sees every later registration.
			AddCommand (new ListCommand (commands));
			AddCommand (new ExitCommand(exitDelegate));
			AddCommand (new FPSCommand ());
			AddCommand (new TestPlayerCommand ());
			AddCommand (new DeletePlayerCommand ());
			AddCommand (new SoundTestCommand ());
			AddCommand (new StartAnalysisCommand ());
			AddCommand (new AddCoinsCommand ());
			AddCommand (new AllCardsCommand());
			AddCommand (new AllPetsCommand());
			AddCommand (new VSyncCommand ());
			// The dimension visualizer is registered only if dimension settings are active when
			// the console is built; the check is not repeated later.
			if (QuateVia.game.GameSettings.dimensionSettings.IsActive)
				AddCommand (new DimensionVisualizerCommand ());

			// These four commands are registered only in debug builds; in other builds typing them
			// gives the not-found message.
			if (Game.IsDebugBuild) 
			{
				AddCommand (new GiveCardCommand ());
				AddCommand (new TestRobotCommand ());
				AddCommand (new StartSceneCommand ());
				AddCommand (new AddSessionTimeCommand ());
			}
		}

		void AddCommand(BaseCommand command) 
		{
			// Indexer assignment means a later command with the same name, ignoring case, replaces
			// the earlier one instead of throwing.
			commands[command.commandName] = command;
		}

		/// <summary>
		/// Returns the input unchanged when it already has parameters or matches several commands,
		/// the full name when one command matches, and null when none match. Example: "fp" gives
		/// "fps"; "all" matches allCards and allPets and comes back as "all"; "xyz" gives null,
		/// which the console treats as no change.
		/// </summary>
		public string AutoCompleteCommand(string partialCommand)
		{
			string commandFound = null;
			int paramsStart = partialCommand.Trim().IndexOf(' ');
			//If command already contains parameters, return it without doing anything
			if(paramsStart > 0)
				return partialCommand;

			foreach(BaseCommand com in commands.Values) 
			{
				//This command can be auto completed
				if(com.commandName.StartsWith(partialCommand, StringComparison.OrdinalIgnoreCase)) 
				{
					//No commands have been previously found that would auto-complete, set command
					if(commandFound == null) 
					{
						commandFound = com.commandName;	
						//Shortcut: Return if the given partial command is exactly the same as the current match
						//Happens for example when trying to autocomplete "t" which is "test" while "testPlayer" also exists
						if(partialCommand.Equals(commandFound, StringComparison.OrdinalIgnoreCase))
							return commandFound;
					}
					//Multiple command match, do nothing
					else 
					{
						return partialCommand;
					}
				};
			};

			// Both branches return commandFound, so no match yields null.
			if(commandFound != null) 
			{
				return commandFound;
			} 
			else 
			{
				return commandFound;
			};
		}

		/// <summary>
		/// Splits at the first space of the trimmed line. "addCoins 50" gives name "addCoins" and
		/// params "50", while "fps" gives name "fps" and null params, which Execute then receives.
		/// </summary>
		public string ParseCommand(string commandLine) 
		{
			int paramsStart = commandLine.Trim().IndexOf(' ');
			string commandName = null;
			string commandParams = null;
			if(paramsStart > 0) 
			{
				commandName = commandLine.Substring(0, paramsStart);
				// Everything after the first space is passed on unchanged, so "giveCard 1 2"
				// passes "1 2" and the command does its own splitting.
				commandParams = commandLine.Substring(paramsStart + 1);
			} 
			else 
			{
				commandName = commandLine;
			};

			// Unknown names return red rich-text output instead of throwing.
			if(!commands.ContainsKey(commandName)) 
			{
				return "<color=\"red\">Command " + commandName + " not found</color>";
			};

			BaseCommand command = commands[commandName];
			// Exceptions thrown inside Execute are not caught here and reach the caller.
			return command.Execute(commandParams);

		}


		/// <summary>
		/// Shared registry keyed by commandName; it is created in AddCommands and also held by
		/// ListCommand.
		/// </summary>
		private Dictionary<string, BaseCommand> commands;
	}
}
