/*
 * Picks the next demo for a level and removes what it used from the level's demoSettings, so
 * repeated calls step through the configured demos. demoSequence is tried first, then demoLevel,
 * then joinDemo; if none is set it throws. demoSequence is split on '|' into elements whose first
 * character is a token: '$' buffers instruction text, '@' appends join data prefixed by any
 * buffered instructions, and '#' copies a named level and stops parsing. Elements left unparsed
 * are written back for the next call.
 */
using System;
using System.Text;

using QuateVia.levels;
namespace QuateVia.ingame{

// Contains functions for parsing demo sequences
internal class DemoParser{
///<summary>
/// The level parameter can hold given demo trial data
/// or the trial data can be taken from a precreated example trial.
///</summary>
internal static GameLevel GetDemoLevel(ref GameLevel level){

GameLevel demoLevel = null;

if (!string.IsNullOrEmpty(level.settings.demoSettings.demoSequence)){

				// Elements are trimmed because the token is read from the first character; an
				// empty element has no first character, and part[0] throws.
				var parts = level.settings.demoSettings.demoSequence.Split('|');
				for (int i = 0; i < parts.Length; i++){
					
					parts[i] = parts[i].Trim();

				}

				bool done = false;
				StringBuilder join = new StringBuilder();
				StringBuilder instructions = new StringBuilder();
				int firstUnprocessed = 0;
				for (int i = 0; i < parts.Length && !done; i++){
					
					string part = parts[i];
					char token = part[0];
					string val = part.Substring(1);

					switch (token){
						// Example: "$a|$b|@x" buffers "a,b", then builds the join "$a,b,x" and
						// consumes all three elements.
						case '@':
							if (join.Length > 0){
								join.Append('|');
							}
							// Store buffered instructions
							if (instructions.Length > 0){
								join.Append("$");
								join.Append(instructions);
								instructions.Length = 0;
								join.Append(",");
							}

							join.Append(val);
							firstUnprocessed = i+1;
							break;
						case '$':
							if (demoLevel != null){
								firstUnprocessed = i;
								done = true;
							}else{
								// Buffer instructions
								if (instructions.Length > 0){
									instructions.Append(",");
								}
								instructions.Append(val);
							}
							break;
						case '#':
							// The copy's instruction sounds become whatever '$' text is buffered
							// at this point.
							demoLevel = GameLevels.Instance.GetLevel(val)?.DeepCopy();
							if (instructions != null){
								demoLevel.settings.instructionSettings.instructionSounds = instructions.ToString();
							}
							firstUnprocessed = i+1;
							done = true;

							break;
						default:
							throw new System.ArgumentException("Parse error in demosequence element: invalid token '" + token + val + "'");
					}
				}

				// Store unprocessed
				if (firstUnprocessed >= parts.Length){
					// Clearing the sequence lets the next call fall through to the demoLevel and
					// joinDemo branches.
					level.settings.demoSettings.demoSequence = null;
				}else{
					// Example: for "@x|$a" the '$a' element follows the last '@', so "$a" is
					// stored back.
					StringBuilder unprocessed = new StringBuilder();
					for (int i = firstUnprocessed; i < parts.Length; i++){
						unprocessed.Append(parts[i]);
						if (i < parts.Length-1){
							unprocessed.Append('|');
						}
					}
					
					level.settings.demoSettings.demoSequence = unprocessed.ToString();					
				}

				// The join text already carries its instructions as a '$' prefix, so none are
				// passed separately.
				if (join.Length > 0){
					// Create new level object
					demoLevel = CreateJoinDemo(level, join.ToString(), null);
				}

}else if (!string.IsNullOrEmpty(level.settings.demoSettings.demoLevel)){
				if (Game.IsDebugBuild) UnityEngine.Debug.Log("Add demo level: " + level.settings.demoSettings.demoLevel);

				// The setting is cleared even when the name is unknown and the copy comes back
				// null.
				demoLevel = GameLevels.Instance.GetLevel(level.settings.demoSettings.demoLevel)?.DeepCopy();
				level.settings.demoSettings.demoLevel = null;

}else if (!string.IsNullOrEmpty(level.settings.demoSettings.joinDemo)){
				if (Game.IsDebugBuild) UnityEngine.Debug.Log("Add join demo: " + level.settings.demoSettings.joinDemo);
				
				demoLevel = CreateJoinDemo(level, level.settings.demoSettings.joinDemo, level.settings.demoSettings.demoInstructions);
				level.settings.demoSettings.joinDemo = null;

}else{
	throw new System.InvalidOperationException("No demo defined");
}

return demoLevel;

        }

		
private static GameLevel CreateJoinDemo(GameLevel level, string joinDemo, string instructions){

// Create new level object
var demoLevel = new GameLevel("JoinDemo");

demoLevel.settings.trialSettings.soundFolder = level.settings.trialSettings.soundFolder;

demoLevel.AddContentRawData(joinDemo);

// Sounds
demoLevel.settings.instructionSettings.instructionSounds = instructions;


return demoLevel;

}

}

}
