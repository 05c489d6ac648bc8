/*
 * Parses a plain-text levels file into named streams of levels and then answers lookups and copy
 * requests over the parsed streams. LoadFileInternal reads the file line by line. Section markers
 * ([DefaultSettings], [StreamSettings:x], % copy lines and # level headers) switch the shared
 * phase field, and the remaining lines are routed to token collection, ReadStreamLine or
 * ReadLevelLine. After the read, passes apply override settings, check that each level has a
 * template source, parse cached adaptation params and resolve referenceLevel by copying.
 * CopyStream deep-copies a stream and swaps each referenceNextFromStream level for a level chosen
 * from the current player's play counts.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using QuateVia.player;
using QuateVia.ui.menus;
using QuateVia.game;

namespace QuateVia.levels
{
	public class GameLevels
	{
		/// <summary>
		/// Kind of line the parser currently expects; section headers set it, and ReadLevelLine
		/// moves LevelSettings to LevelContent on a "content:" line.
		/// </summary>
		protected enum Phase { None, DefaultSettings, StreamSettings, LevelSettings, LevelContent }
		/// <summary>
		/// Shared by LoadFileInternal and ReadLevelLine and reset to None at the start of every
		/// parse, including nested parses of a referenceFile.
		/// </summary>
		private Phase phase;
		private const bool ShouldLevelExist = true;

		/// <summary>
		/// Token pair from a "$" line in a DefaultSettings section, applied as plain text
		/// substitution to later level lines.
		/// </summary>
		private struct StringReplacement
		{
			public string key, replacement;
			public StringReplacement(string key, string val) { this.key = key; this.replacement = val; }
		}

		/// <summary>
		/// Replaced as a whole by Load; GetStreamsReference hands out this same list.
		/// </summary>
		private List<GameLevelStream> streams = new List<GameLevelStream>();

		/// <summary>
		/// Assigned only through SetInstance, which CreateInstance also uses.
		/// </summary>
		public static GameLevels Instance { get; private set; }

		/// <summary>
		/// Allows setting a different path to the levels file than the default 'levels/levels.txt'
		/// For example include other language support/version of levels using 'levels/levels_sv.txt'
		/// </summary>
		public static string LevelsResourcePath { get { return levelsResourcePath; } set { levelsResourcePath = value; } }

		private static string levelsResourcePath = "levels/levels.txt";

		/// <summary>
		/// LoadDefaultLevelsFile catches its own errors, so Instance is set to a GameLevels even
		/// when the file is missing or invalid; it is then just empty.
		/// </summary>
		public static void CreateInstance()
		{
			SetInstance(LoadDefaultLevelsFile());
		}

		public static void SetInstance(GameLevels levels)
		{
			Instance = levels;
		}

		/// <summary>
		/// The parse result is assigned only after parsing returns, so when parsing throws, the
		/// previously loaded streams stay in place.
		/// </summary>
		public virtual void Load(string text, string levelsFileName)
		{
			streams = LoadFileInternal(text, levelsFileName);
		}


		/// <summary>
		/// Also used for the nested parse of a referenceFile, which runs with its own local
		/// defaults, replacements and stream names.
		/// </summary>
		private List<GameLevelStream> LoadFileInternal(string levelsFileText, string levelsFileName)
		{
			using (TextReader sr = new StringReader(levelsFileText))
			{
				return LoadFileInternal(sr, levelsFileName);
			}
		}

		/// <summary>
		/// Returns the streams in the order they are first seen, whether declared, copied or
		/// created implicitly by a level header.
		/// </summary>
		private List<GameLevelStream> LoadFileInternal(TextReader r, string levelsFileName)
		{
			ErrorLog.LogWithoutConsole("Loading levels file " + levelsFileName);
			// Flat list of every level seen, including levels from copied streams, used for the
			// name check and the post-read passes.
			List<GameLevel> levels = new List<GameLevel>();
			List<GameLevelStream> streams = new List<GameLevelStream>();

			string line;
			GameLevel currentLevel = null;
			GameLevelStream currentStream = null;

			int lineNumber = 0;
			phase = Phase.None;

			// Stays null until a [DefaultSettings] header; a second header starts a fresh
			// dictionary, dropping earlier defaults for levels that follow.
			Dictionary<string, string> defaultSettings = null;
			// Never cleared, so tokens from every DefaultSettings section apply to all later level
			// lines.
			List<StringReplacement> replacements = new List<StringReplacement>();
			bool isCommentOn = false;
			// Stream names are unique ignoring case under the current culture.
			Dictionary<string, GameLevelStream> streamsByName = new Dictionary<string, GameLevelStream>(StringComparer.CurrentCultureIgnoreCase);

			while ((line = r.ReadLine()) != null)
			{
				lineNumber++;
				// Trimming makes indentation irrelevant and lets every prefix check below test the
				// first visible character.
				line = line.Trim();
				if (line.Length == 0)
				{
					continue;
				}

				// Line comments are dropped before the block-comment state is checked, so they are
				// skipped both inside and outside a block.
				if (line.StartsWith(";") || line.StartsWith("//"))
				{
					continue;
				}
				else if (line.StartsWith("/*"))
				{
					isCommentOn = true;
				}

				if (isCommentOn)
				{
					if (line.StartsWith("*/"))
					{
						isCommentOn = false;
					}
					continue;
				}

				// Headers are tested before the phase dispatch, so any of them ends the current
				// section; for example a "#" line during level content starts the next level.
				if (line.StartsWith("[DefaultSettings]"))
				{
					//starts reading default settings
					phase = Phase.DefaultSettings;
					defaultSettings = new Dictionary<string, string>();
				}
				else if (line.StartsWith("[StreamSettings:"))
				{
					//start reading stream
					phase = Phase.StreamSettings;
					// Name is the text between the first ':' and the first ']':
					// "[StreamSettings:Basics]" gives "Basics".
					int startIndex = line.IndexOf(':') + 1;
					string streamName = line.Substring(startIndex, line.IndexOf(']') - startIndex);
					// A stream created implicitly by an earlier level header also counts as
					// already defined.
					if (streamsByName.ContainsKey(streamName))
					{
						throw new IOException("Error reading levels file, line: " + lineNumber + ". Stream already defined: " + streamName);
					}
					currentStream = new GameLevelStream(streamName);
					streams.Add(currentStream);
					streamsByName[streamName] = currentStream;
				}
				else if (line.StartsWith("%"))
				{
					// start reading level stream copy lines
					// e.g.
					//% Letters on screen (ui trials with line layout)
					//% English letters (learning)
					phase = Phase.None;
					// Format is "% NewName : ExistingName"; "%Copy: Basics" gives stream1Name
					// "Copy" and stream2Name "Basics". The phase becomes None, so lines after it
					// are logged as invalid until the next header.
					string[] levelStreamCopyLine = line.Split(new char[] { ':' });
					string stream1Name = levelStreamCopyLine[0].Substring(1).Trim();
					string stream2Name = levelStreamCopyLine[1].Trim();
					if (streamsByName.ContainsKey(stream1Name))
					{
						throw new IOException("Error reading levels file, line: " + lineNumber + ". Stream already defined: " + stream1Name);
					}
					if (!streamsByName.ContainsKey(stream2Name))
					{
						throw new IOException("Error reading levels file, line: " + lineNumber + ". Referenced stream not found: " + stream2Name);
					}
					GameLevelStream copyStream = streamsByName[stream2Name].DeepCopy();
					// Copied levels join the flat list so they also go through the override and
					// reference passes.
					levels.AddRange(copyStream.streamLevels);
					copyStream.streamName = stream1Name;
					streams.Add(copyStream);
					streamsByName[stream1Name] = copyStream;
				}
				else if (line.StartsWith("#"))
				{
					//start reading level
					phase = Phase.LevelSettings;
					currentLevel = new GameLevel();
					// Text after "#" is the level's FullName; the stream it joins comes from the
					// level's StreamName.
					currentLevel.FullName = line.Substring(1).Trim();

					// Names shorter than two characters are rejected, so "#A" throws.
					if (currentLevel.FullName.Length < 2)
					{
						throw new IOException("Error reading levels file, line: " + lineNumber + ". Level name not long enough: " + currentLevel.FullName);
					}

					// Linear scan, ignoring case; a name equal to any earlier level's, including
					// copied ones, is an error.
					foreach (GameLevel l in levels)
					{
						if (l.FullName.Equals(currentLevel.FullName, StringComparison.CurrentCultureIgnoreCase))
						{
							throw new IOException("Error reading levels file, line: " + lineNumber + ". Level name not unique: " + currentLevel.FullName);
						}
					}

					levels.Add(currentLevel);

					string streamName = currentLevel.StreamName;
					currentStream = null;
					// A stream that no [StreamSettings] section declared is created here and
					// appended after the existing streams.
					if (streamsByName.ContainsKey(streamName))
					{
						currentStream = streamsByName[streamName];
					}
					else
					{
						currentStream = new GameLevelStream(streamName);
						streamsByName[streamName] = currentStream;
						streams.Add(currentStream);
					}
					currentStream.streamLevels.Add(currentLevel);
					if (defaultSettings != null)
					{
						// Each level gets its own copy of the defaults as they stand now, so its
						// overrides don't change the shared dictionary and defaults defined later
						// don't reach it.
						currentLevel.overrideSettingsRawData = new Dictionary<string, string>(defaultSettings);
					}
				}
				else if (phase == Phase.DefaultSettings)
				{
					// "$NAME$ = en" splits at the first '=' into key "$NAME$" and replacement
					// "en"; a "$" line without '=' makes Substring throw.
					if (line.StartsWith("$"))
					{
						//is some sort of token replacement <$token=name$>
						int t = line.IndexOf("=");
						string token = line.Substring(0, t).Trim();
						string name = line.Substring(t + 1).Trim();
						replacements.Add(new StringReplacement(token, name));
					}
					else
					{
						//"name: value"
						int sep = line.IndexOf(":");

						string name = line.Substring(0, sep).Trim();
						// Keys in the default section are checked only in debug builds, and only
						// IOException gets the extra log with the line number.
						if (Game.IsDebugBuild)
						{
							try
							{
								CheckSettingKey(name);
							}
							catch (IOException ioe)
							{
								Debug.LogError("Error reading levels file, line: " + lineNumber);
								throw ioe;
							}
						}
						string val = line.Substring(sep + 1).Trim();

						defaultSettings[name] = val;
					}
				}
				else if (phase == Phase.StreamSettings)
				{
					ReadStreamLine(currentStream, line, lineNumber);
				}
				else if (phase == Phase.LevelSettings || phase == Phase.LevelContent)
				{
					// Replacements run in definition order on the whole line, so a later token can
					// act on text produced by an earlier replacement.
					for (int i = 0; i < replacements.Count; i++)
					{
						StringReplacement r0 = replacements[i];
						if (line.Contains(r0.key))
						{
							line = line.Replace(r0.key, r0.replacement);
						}
					}
					ReadLevelLine(currentStream, currentLevel, line, lineNumber, levelsFileName);
				}
				else
				{
					// Reached for lines after a % copy line or before any header; such lines are
					// logged and otherwise ignored.
					Debug.LogError("Invalid phase " + phase + " on line " + lineNumber + ": " + line);
				}
			}

			// Overrides are applied only after the whole file is read, so all override lines for a
			// level are collected regardless of where they appear among its settings.
			foreach (GameLevel l in levels)
			{
				if (l.settings != null)
				{
					try
					{
						l.settings.ApplyOverrideSettings(l.overrideSettingsRawData);
					}
					catch (Exception e)
					{
						throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + l.FullName + ". " + e.Message);
					}
				}
				else
				{
					// A level without its own settings must get them from referenceLevel,
					// referenceFile or referenceNextFromStream.
					if (l.referenceLevel == null && (l.referenceFile == null && l.referenceNextFromStream == null))
					{
						throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + l.FullName + " template not set.");
					}
				}
				// Parsed here rather than while reading because the adaptation type is known only
				// after the overrides above are applied; the dictionary key is the source line
				// number used in error reports.
				if (l.adaptationParamsRawData != null)
				{
					foreach(var kvp in l.adaptationParamsRawData)
					{
						try
						{
							AddOverrideAdaptationParams(l, kvp.Key, kvp.Value);
						}
						catch (Exception e)
						{
							throw new ArgumentException("Failed to verify adaptation params for level " + l.FullName + " in " + levelsFileName + " line " + kvp.Key, e);
						}
					}
				}
			}

			//handle referenceLevel value -> fill level (can't do during actual file reading) to have copy instances of settings
			foreach (GameLevel l in levels)
			{
				// Runs after all levels exist, so a level may refer to one defined later in the
				// file.
				if (l.referenceLevel != null)
				{
					bool foundLevel = false;
					foreach (GameLevel l2 in levels)
					{
						// string.Equals here is ordinal and case-sensitive, unlike the
						// case-insensitive name uniqueness check.
						if (l2.FullName.Equals(l.referenceLevel))
						{
							foundLevel = true;
							if (l2.contentRawData != null)
							{
								// Content lines are copied into a new list, so later changes to
								// either level's content list don't affect the other.
								l.contentRawData = new List<string>(l2.contentRawData.Count);
								foreach (string s in l2.contentRawData)
								{
									l.contentRawData.Add(s);
								}
							}
							// The referencing level gets its own settings objects, with its own
							// overrides applied on top of the referenced level's settings.
							l.settings = l2.settings.DeepCopy();
							l.settings.ApplyOverrideSettings(l.overrideSettingsRawData);
							l.templateName = l2.templateName;
						}
					}
					if (!foundLevel)
					{
						throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + l.FullName + " referenceLevel not found:" + l.referenceLevel);
					}
				}
			}

			return streams;
		}

		/// <summary>
		/// Only "description:" and "soundFolder:" are recognised; any other line in a stream
		/// section is ignored without error.
		/// </summary>
		private void ReadStreamLine(GameLevelStream stream, string line, int lineNumber)
		{
			if (line.StartsWith("description:"))
			{
				stream.description = line.Substring(line.IndexOf(':') + 1).Trim();
			}
			else if (line.StartsWith("soundFolder:"))
			{
				if (stream.streamDefaultSettings == null)
				{
					// Created on first use and later serves as the base settings for each
					// "template:" line of a level in this stream.
					stream.streamDefaultSettings = new LevelSettings(stream.streamName + "_defaultSettings");
				}
				string soundFolder = line.Substring(line.IndexOf(':') + 1).Trim();
				stream.streamDefaultSettings.trialSettings.soundFolder = soundFolder;
			}
		}

		private void ReadLevelLine(GameLevelStream currentStream, GameLevel level, string line, int lineNumber, string levelsFileName)
		{
			// In content mode every line is raw content until the next header; a "template:" line
			// here most likely means a level header lost its "#".
			if (phase == Phase.LevelContent)
			{
				//if line is start of next level, it is a sign of error in levels file
				if (line.StartsWith("template:"))
				{
					throw new IOException("Error reading levels file:" + levelsFileName + "\n Line: " + lineNumber + ". Found '" + line.Trim() + "' while reading level content for '#" + level.FullName + "'! Check level structure, missing # from level name?");
				}
				level.AddContentRawData(line);
				return;
			}

			if (phase != Phase.LevelSettings)
			{
				throw new InvalidOperationException("Invalid phase");
			}

			// These keys and the shortcuts below are handled before "template:", but the shortcuts
			// write into level.settings, so they need a template line earlier in the level.
			if (line.StartsWith("referenceNextLevelFromStream:"))
			{
				string streamName = line.Substring("referenceNextLevelFromStream:".Length).Trim();
				level.referenceNextFromStream = streamName;
				return;
			}

			if (line.StartsWith("visibleName:"))
			{
		        level.VisibleName = line.Substring("visibleName:".Length).Trim();
                return;
			}

		    if (line.StartsWith("description:"))
		    {
		        level.description = line.Substring("description:".Length).Trim();
		        return;
		    }

            if (CheckShortCuts(level, line))
			{
				return;
			}

			if (line.StartsWith("template:"))
			{
				level.templateName = line.Substring("template:".Length).Trim();
				// With stream defaults, the level starts from a copy of them renamed to the
				// template and has the template applied on top; otherwise it starts from a copy of
				// the named template.
				if (currentStream != null && currentStream.streamDefaultSettings != null)
				{
					// Assigning settings here replaces any earlier settings object, so shortcut
					// values written before a later "template:" line are lost.
					level.settings = currentStream.streamDefaultSettings.DeepCopy();
					level.settings.Name = level.templateName;
					LevelTemplates.ApplyTemplateSettings(level.settings, level.templateName);
				}
				else
				{
					try
					{
						// Any failure to get the template is reported as a missing template with
						// the file and line.
						LevelSettings templateSettings = LevelSettings.GetAddTemplate(level.templateName);
						level.settings = templateSettings.DeepCopy();
					}
					catch (Exception)
					{
						throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Template does not exist: " + level.templateName);
					}
				}
			}
			else if (line.StartsWith("referenceLevel:"))
			{
				level.referenceLevel = line.Substring("referenceLevel:".Length).Trim();
			}
			else if (line.StartsWith("referenceFile:"))
			{
				//copy structure from file:
				level.referenceFile = line.Substring("referenceFile:".Length).Trim();
				// The referenced file is parsed immediately with a recursive call and must yield
				// exactly one stream; the first level of that stream supplies content, template
				// name and settings.
				string levelText = ResourceList.Instance.GetText(level.referenceFile);
				if (string.IsNullOrEmpty(levelText))
				{
					throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Referenced file " + level.referenceFile + " does not exist!");
				}
                // The nested parse runs on this same instance and shares the phase field, so the
                // phase is set back to LevelSettings after it returns.
                IList<GameLevelStream> levelStreams = LoadFileInternal(levelText, level.referenceFile);
                phase = Phase.LevelSettings;
                if(levelStreams.Count != 1 )
				{
					throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Referenced file " + level.referenceFile + " contains " + levelStreams.Count + " levels! There should be only one level specified in referenced file.");
				}
				GameLevel referencedLevel = levelStreams [0].streamLevels[0];
				level.contentRawData = new List<string>(referencedLevel.contentRawData.Count);
				foreach (string s in referencedLevel.contentRawData)
				{
					level.AddContentRawData(s);
				}
				level.templateName = referencedLevel.templateName;
				level.settings = referencedLevel.settings.DeepCopy ();
			}
			else if (line.StartsWith("content:"))
			{
				// Text after "content:" on the same line becomes the first content line, so
				// "content: a b" stores "a b"; an empty remainder adds nothing.
				phase = Phase.LevelContent;
				level.contentRawData = new List<string>();
				string content = line.Substring("content:".Length).Trim();
				if (content.Length > 0)
				{
					level.AddContentRawData(content);
				}
			}
			else
			{
				if (level == null)
				{
					throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". No level.");
				}
				// A line without a colon is an error, while a line that starts with ':' (sep == 0)
				// is silently ignored.
				int sep = line.IndexOf(':');
				if(sep < 0)
				{
					throw new IOException("Unrecognized line '"+line+"' in " + levelsFileName + "\n Line: " + lineNumber);
				}
				if (sep > 0)
				{
					//"name: value"
					string name = line.Substring(0, sep).Trim();
					string val = line.Substring(sep + 1).Trim();

					// Module params are parsed immediately, so the template (and with it the game
					// module) must already be set on this level.
					if (name.Equals("moduleParams"))
					{
						//it's actually module params
						//format moduleParams: a=b|c=d|e=f
						try
						{
							AddOverrideModuleParams(level, lineNumber, val);
						}
						catch (Exception e)
						{
							throw new ArgumentException("Failed to verify module params for level " + level.FullName + " in " + levelsFileName + ", line: " + lineNumber, e);
						}
					}
					else if (name.Equals("adaptationParams"))
					{
						// format adaptationParams: a=b|c=d|e=f
						// Adding params is allowed only after the adaptation has been defined.
						// To simplify implementation adaptation param lines are cached for later parsing in level file reading.
						if(level.adaptationParamsRawData == null)
						{
							level.adaptationParamsRawData = new Dictionary<int, string>();
						}
						// Each adaptationParams line is kept under its own line number, so several
						// lines for one level are all parsed later.
						level.adaptationParamsRawData[lineNumber] = val;
					}
					else
					{
						try
						{
							// Unlike the default section, level keys are always checked, in every
							// build.
							CheckSettingKey(name);
						}
						catch (IOException ioe)
						{
							throw new IOException ("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber, ioe);
						}
						if (level.overrideSettingsRawData == null)
						{
							level.overrideSettingsRawData = new Dictionary<string, string>();
						}
						// A repeated key overwrites the earlier value, including a value copied
						// from the defaults.
						level.overrideSettingsRawData[name] = val;
					}
				}
			}
		}

		/// <summary>
		/// Shorthand keys that write straight into the settings objects instead of the override
		/// dictionary. They apply at once, and returning false sends the line on to the general
		/// handling in ReadLevelLine.
		/// </summary>
		private bool CheckShortCuts(GameLevel level, string line)
		{
			if(line.StartsWith("levelProbabilityMultiplier:"))
			{
				// Handled outside the try because it writes to the level itself, not to its
				// settings; a non-integer value throws FormatException.
				level.levelProbabilityMultiplier = int.Parse(line.Substring("levelProbabilityMultiplier:".Length).Trim());
				return true;
			}
			try
			{
				if (line.StartsWith("instructions:"))
				{
					level.settings.instructionSettings.instructionSounds = line.Substring("instructions:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("instructionSounds:"))
				{
					level.settings.instructionSettings.instructionSounds = line.Substring("instructionSounds:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("instructionsText:"))
				{
					level.settings.instructionSettings.instructionsText = line.Substring("instructionsText:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("demoSequence:"))
				{
					level.settings.demoSettings.demoSequence = line.Substring("demoSequence:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("joinDemo:"))
				{
					level.settings.demoSettings.joinDemo = line.Substring("joinDemo:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("demoLevel:"))
				{
					level.settings.demoSettings.demoLevel = line.Substring("demoLevel:".Length).Trim();
					return true;
				} else if(line.StartsWith("demoInstructions:"))
				{
					level.settings.demoSettings.demoInstructions = line.Substring("demoInstructions:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("demo:"))
				{
					if (Game.IsDebugBuild)
					{
						Debug.LogWarning("The old 'demo' attribute is now 'joinDemo'");
					}
					level.settings.demoSettings.joinDemo = line.Substring("demo:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("soundFolder:"))
				{
					level.settings.trialSettings.soundFolder = line.Substring("soundFolder:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("imageFolder:"))
				{
					level.settings.trialSettings.imageFolder = line.Substring("imageFolder:".Length).Trim();
					return true;
				}
				else if (line.StartsWith("contentType:"))
				{
					// Enum.Parse is case-sensitive and throws ArgumentException for an unknown
					// name.
					level.settings.analysisSettings.contentType = (ContentType)Enum.Parse(typeof(ContentType), line.Substring("contentType:".Length).Trim());
					return true;
				}
				else if (line.StartsWith("blacklistedCards:"))
				{
					if(level.settings.moduleSettings.blacklistedCardIDs == null)
					{
						level.settings.moduleSettings.blacklistedCardIDs = new List<int>();
					}
					// Values are appended, so several lines accumulate. "blacklistedCards: 3, 7"
					// splits into " 3" and " 7", which int.Parse accepts with the surrounding
					// spaces, but an empty entry from a trailing comma throws.
					string[] blacklistedCardStrings = line.Substring("blacklistedCards:".Length).Split(',');
					foreach (string s in blacklistedCardStrings)
					{
						level.settings.moduleSettings.blacklistedCardIDs.Add(int.Parse(s));
					}
					return true;
				}
				return false;
			}
			catch (NullReferenceException e)
			{
				// A null settings object means no template was set yet; any other
				// NullReferenceException is rethrown.
				if(level.settings == null)
				{
					string msg = string.Format("Template must be set before other settings - level \"{0}\",\nline \"{1}\"", level.FullName, line);
					Debug.LogError(msg);
					throw new Exception(msg, e);
				}
				throw e;
			}
		}

		/// <summary>
		/// Accepts a key that is "group.field" with group a public field of LevelSettings, a field
		/// of LevelSettings itself, or a field of the type of any public instance field of
		/// LevelSettings. Lookups are case-sensitive and see public fields only.
		/// </summary>
		private static void CheckSettingKey(string key)
		{
			if(key.EndsWith("maxItemsOnScreen"))
			{	//"hidden" setting, cannot be changed from levels file because would or could mess up module code logic
				throw new InvalidOperationException("maxItemsOnScreen cannot be changed from the levels file, it is a module limit!"); 
			}
			// Only the first dot splits the key, so "a.b.c" looks for a field named "b.c" on the
			// type of a and fails.
			int p = key.IndexOf('.');
			if (p > 0)
			{
				// Nested settings, has at least a single . e.g. demoSettings.demoInstructions
				string leftside = key.Substring(0, p).Trim();
				string rightSide = key.Substring(p + 1);
				FieldInfo leftSideField = typeof(LevelSettings).GetField(leftside);
				if (leftSideField == null)
				{
					throw new IOException("LevelSetting member \"" + leftside + "\" does not exist.");
				}
				FieldInfo rightSideField = leftSideField.FieldType.GetField(rightSide);
				if (rightSideField == null)
				{
					throw new IOException("Setting \"" + rightSide.Trim() + "\" does not exist in " + leftSideField.FieldType + ".");
				}
				return;
			}
			else if (typeof(LevelSettings).GetField(key) != null)
			{
				return;
			}
			else
			{
				FieldInfo[] infos = typeof(LevelSettings).GetFields(BindingFlags.Public | BindingFlags.Instance);
				for (int i = 0; i < infos.Length; i++)
				{
					FieldInfo info = infos[i];
					if (info.IsPublic && !info.IsStatic)
					{
						if (info.FieldType.GetField(key) != null)
						{
							return;
						}
					}
				}
			}

			throw new IOException("Setting \"" + key.Trim() + "\" does not exist.");
		}

		/// <summary>
		/// Splits "a=b|c=d" on '|', skipping empty entries, looks each key up in the module's
		/// nested ModuleParams enum and then in BaseTrialGame.BaseModuleParams, and stores the
		/// value parsed to the type ModuleParamsMapper expects.
		/// </summary>
		private void AddOverrideModuleParams(GameLevel level, int lineNumber, string moduleParamsRaw)
		{
			string[] splitModuleParams = moduleParamsRaw.Split('|');
			Type moduleType = IngameModuleFinder.GetGameModuleType(level.settings.moduleSettings.gameModule);
			Type paramsEnumType = moduleType.GetNestedType("ModuleParams");
			foreach (string splitModuleParam in splitModuleParams)
			{
				if (splitModuleParam.Length == 0)
				{
					continue;
				}
				// splitModuleParam == mutePartialChainCubes = 1
				int index = splitModuleParam.IndexOf("=");
				string key = splitModuleParam.Substring(0, index).Trim();

				Enum enumKey = null;
				if (paramsEnumType != null)
				{
					try
					{
						// Find in the module specific parameters.
						enumKey = (Enum)Enum.Parse(paramsEnumType, key);
					}
					catch { }
				}
				if (enumKey == null)
				{
					// Fallback to base parameters, they are accessible always.
					try
					{
						enumKey = (Enum)Enum.Parse(typeof(BaseTrialGame.BaseModuleParams), key);
					}
					catch { }
				}

				if (enumKey == null)
				{
					throw new IOException(string.Format("Unknown module parameter {0} for module {1} (level {2}, template {3}, line {4}", key, level.settings.moduleSettings.gameModule, level.FullName, level.settings.Name, lineNumber));
				}
				string value = splitModuleParam.Substring(index + 1).Trim();
				Type paramType = ModuleParamsMapper.GetExpectedType(enumKey);
				object parsedValue = Convert.ChangeType(ParseType(value, paramType), paramType);
				level.settings.moduleSettings.AddModuleParam(enumKey, parsedValue);
			}
		}

		/// <summary>
		/// Runs from the post-read pass, so the adaptation name already reflects overrides; unlike
		/// module params, there is no fallback set of base keys.
		/// </summary>
		private void AddOverrideAdaptationParams(GameLevel level, int lineNumber, string adaptationParamsRaw)
		{
			string[] splitAdaptationParams = adaptationParamsRaw.Split('|');
			Type adaptationType = AdaptationFinder.GetAdaptationClass(level.settings.adaptationSettings.adaptation);
			Type paramsEnumType = adaptationType.GetNestedType("AdaptationParams");
			foreach (string splitAdaptationParam in splitAdaptationParams)
			{
				if (splitAdaptationParam.Length == 0)
				{
					continue;
				}
				// splitModuleParam == mutePartialChainCubes=1
				int index = splitAdaptationParam.IndexOf("=");
				string key = splitAdaptationParam.Substring(0, index).Trim();

                Enum enumKey = null;
				try
				{
                    enumKey = (Enum)Enum.Parse(paramsEnumType, key);
				}
                catch { }
                if (enumKey == null)
                {
                    throw new IOException(string.Format("Unknown/unsupported adaptation parameter {0} for adaptation {1} (level {2}, module {3}, template {4}, line {5}", key, level.adaptationSettings.adaptation, level.FullName, level.settings.moduleSettings.gameModule, level.settings.Name, lineNumber));
                }
				string value = splitAdaptationParam.Substring(index + 1).Trim();
				Type paramType = AdaptationParamsMapper.GetExpectedType(enumKey);
				object parsedValue = ParseType(value, paramType);
				level.settings.adaptationSettings.AddAdaptationParam(enumKey, Convert.ChangeType(parsedValue, paramType));
			}
		}

		/// <summary>
		/// Maps a raw string to string, int, bool, float or any enum, and throws for any other
		/// type.
		/// </summary>
		private static object ParseType(string value, Type expectedType)
		{
			if (expectedType == typeof(string))
			{
				return value;
			}
			else if (expectedType == typeof(int))
			{
				return int.Parse(value);
			}
			else if (expectedType == typeof(bool))
			{
				// bool.Parse accepts "true" or "false" in any case, but not "1" or "0".
				return bool.Parse(value);
			}
			else if (expectedType == typeof(float))
			{
				// Invariant culture, so "0.5" parses the same in every locale; int.Parse above
				// uses the current culture.
				return float.Parse(value, NumberFormatInfo.InvariantInfo);
			}
			if (expectedType.IsEnum)
			{
				try
				{
					return Enum.Parse(expectedType, value);
				}
				catch (Exception)
				{
					throw new ArgumentException("'" + value + "' is not a supported value for parameter '" + expectedType.Name + "'");
				}
			}
			throw new Exception("Parsing string " + value + " to type " + expectedType + " not supported");
		}

		/// <summary>
		/// A name without ':' is looked up in the default stream from GameSettings. Otherwise the
		/// text before the first colon must equal a stream name ignoring case, and that stream's
		/// FindLevel gets the full name. Returns null when nothing matches, logging only when
		/// shouldExist is true.
		/// </summary>
		virtual public GameLevel GetLevel(string levelName, bool shouldExist = true)
		{
			if (levelName == null) { return null; }

			int i = levelName.IndexOf(':');
			if (i < 0) //default stream
			{
				if (QuateVia.game.GameSettings.levelSelection.levelStreamName != null)
				{
					GameLevelStream defStream = GetStream(QuateVia.game.GameSettings.levelSelection.levelStreamName);
					GameLevel gameLevel = null;
					if (defStream != null)
					{
						gameLevel = defStream.FindLevel(levelName);
					}
					if (shouldExist && gameLevel == null)
					{
						Debug.LogError(string.Format("Could not find level {0} in default stream {1}", levelName, QuateVia.game.GameSettings.levelSelection.levelStreamName));
					}
					return gameLevel;
				}
				else
				{
					if (shouldExist)
					{
						Debug.LogError(string.Format("No stream part in level name {0} and no game default stream", levelName));
					}
					return null;
				}
			}
			for (int j = 0; j < streams.Count; j++)
			{
				GameLevelStream s = streams[j];
				// Comparing the length first makes the prefix check an exact match: for
				// "Basics:Level 1", i is 6, so only streams named "Basics" in any case pass.
				if (s.streamName.Length == i)
				{
					if (levelName.StartsWith(s.streamName, StringComparison.CurrentCultureIgnoreCase))
					{
						GameLevel g = s.FindLevel(levelName);
						if (g != null)
						{
							return g;
						}
					}
				}
			}
			if (shouldExist)
			{
				Debug.LogWarning(string.Format("Could not find level {0}", levelName));
			}
			return null;
		}

		/// <summary>
		/// Returns the live list; changes to it or its levels affect this instance.
		/// </summary>
		public List<GameLevelStream> GetStreamsReference()
		{
			return streams;
		}

		/// <summary>
		/// Copy the list of streams and their levels. Levels containing dynamic references (referenceNextFromStream) are copied to point to current version of the referenced level.
		/// </summary>
		/// <returns>A list of game level stream instances</returns>
		virtual public List<GameLevelStream> GetStreamsCopy(bool includeInactive = true)
		{
			// Streams left with no levels after filtering are dropped from the result.
			List<GameLevelStream> streamCopies = new List<GameLevelStream>(streams.Count);
			for (int i = 0; i < streams.Count; i++)
			{
				GameLevelStream toBeCopied = streams[i];
				GameLevelStream copy = CopyStream(toBeCopied, includeInactive);
				if (copy.streamLevels.Count > 0)
				{
					streamCopies.Add(copy);
				}
			}
			return streamCopies;
		}

		virtual public GameLevelStream CopyStream(string streamName, bool includeInactive = true)
		{
			GameLevelStream toBeCopied = GetStream(streamName);
			return CopyStream(toBeCopied, includeInactive);
		}

		virtual public GameLevelStream CopyStream(GameLevelStream stream, bool includeInactive = true)
		{
			// The stream is deep-copied first, so filtering and reference replacement below don't
			// touch the stored stream.
			stream = stream.DeepCopy();

			if(!includeInactive)
			{
				// Iterates backwards so RemoveAt doesn't shift entries still to be visited.
				for(int i = stream.streamLevels.Count - 1; i >= 0; i--)
				{
					GameLevel level = stream.streamLevels[i];
					if(level.settings != null && level.settings.inactive)
					{
						stream.streamLevels.RemoveAt(i);
					}
				}
			}
			HandleDynamicReferences(stream);
			return stream;
		}

		private void HandleDynamicReferences(GameLevelStream stream)
		{
			HandleDynamicReferences(stream.streamLevels);
		}

		private void HandleDynamicReferences(List<GameLevel> levels)
		{
			for (int i = 0; i < levels.Count; i++)
			{
				levels[i] = HandleDynamicReferences(levels[i]);
			}
		}

		/// <summary>
		/// Replaces a dynamic-reference level with a level from the referenced stream. With no
		/// current player it returns the first one; otherwise it returns the one with the fewest
		/// tries, where the strict &lt; keeps the earliest on a tie (tries 3, 1, 1 pick the
		/// second). It returns null when the stream is missing or empty. The level returned is the
		/// stored object from streams.
		/// </summary>
		private GameLevel HandleDynamicReferences(GameLevel level)
		{
			if (level.referenceNextFromStream != null)
			{
				GameLevel leastPlayedLevel = null; //default
				int leastPlayedTimes = int.MaxValue;

				Player player = PlayerHandler.CurrentPlayer;

				GameLevelStream stream = GetStream(level.referenceNextFromStream);
				if (stream != null)
				{
					for (int i = 0; i < stream.streamLevels.Count; i++)
					{
						GameLevel streamLevel = stream.streamLevels[i];
						if (player == null) //no player -> non-tracking mode (demo mode?), return first
						{
							return streamLevel;
						}
						int times = player.playedLevels.GetTimesTried(streamLevel.FullName);
						if (times < leastPlayedTimes)
						{
							leastPlayedTimes = times;
							leastPlayedLevel = streamLevel;
						}
					}
				}
				return leastPlayedLevel;
			}
			return level;
		}

		/// <param name="streamName">Same as in [StreamSettings:xxx]</param>
		public GameLevelStream GetStream(string streamName)
		{
			for (int i = 0; i < streams.Count; i++)
			{
				GameLevelStream stream = streams[i];
				if (stream.streamName.Equals(streamName, StringComparison.CurrentCultureIgnoreCase))
				{
					return stream;
				}
			}
			return null;
		}

		/// <summary>
		/// Loads the default language version of levels
		/// </summary>
		public static GameLevels LoadDefaultLevelsFile()
		{
			GameLevels levels = new GameLevels();
			try
			{
				string levelsFileContents = ResourceList.Instance.GetText(LevelsResourcePath);
				if (string.IsNullOrEmpty(levelsFileContents))
				{
					Debug.LogError("Levels file not found: " + LevelsResourcePath);
				}
				else
				{
					levels.Load(levelsFileContents, LevelsResourcePath);
				}
			}
			catch (Exception e)
			{
				ErrorLogView.LogError("Error loading default levels file!", null);
				ErrorLogView.LogException(e, null);
				if (e.InnerException != null)
				{
					ErrorLogView.LogException(e.InnerException, null);
				}
			}
			return levels;
		}

		public IList<string> GetStreamNamesList()
		{
			List<string> list = new List<string>(streams.Count);
			for (int i = 0; i < streams.Count; i++)
			{
				list.Add(streams[i].streamName);
			}
			return list;
		}

		/// <summary>
		/// Scans backwards from the last level of the last stream and returns the first level the
		/// delegate accepts.
		/// </summary>
		public GameLevel GetLastApplicableLevel(GameLevels.LevelCheckDelegate levelChecker)
		{
			for (int s = streams.Count - 1; s >= 0; s--)
			{
				GameLevelStream stream = streams[s];
				for (int i = stream.streamLevels.Count - 1; i >= 0; i--)
				{
					GameLevel level = stream.streamLevels[i];
					if (levelChecker(level))
					{
						return level;
					}
				}
			}
			return null;
		}

		public GameLevel GetFirstApplicableLevel(GameLevels.LevelCheckDelegate levelChecker)
		{
			for (int s = 0; s < streams.Count; s++)
			{
				GameLevelStream stream = streams[s];
				for (int i = 0; i < stream.streamLevels.Count; i++)
				{
					GameLevel level = stream.streamLevels[i];
					if (levelChecker(level))
					{
						return level;
					}
				}
			}
			return null;
		}

		public GameLevel GetFirstApplicableLevelFromStream(GameLevelStream stream, GameLevels.LevelCheckDelegate levelChecker)
		{
			for (int i = 0; i < stream.streamLevels.Count; i++)
			{
				GameLevel level = stream.streamLevels[i];
				if (levelChecker(level))
				{
					return level;
				}
			}
			return null;
		}

		public delegate bool LevelCheckDelegate(GameLevel level);

		/// <summary>
		/// Levels without settings are skipped before their intention is read.
		/// </summary>
		public bool HasLevelsWithIntention(LevelIntention intention)
		{
			return GetFirstApplicableLevel(level => level.settings != null && level.analysisSettings.levelIntention == intention) != null;
		}

		/// <summary>
		/// Appends every level in stream order to the given list without clearing it first.
		/// </summary>
		public void GetLevelList(IList<GameLevel> levelsList)
		{
			for (int s = 0; s < streams.Count; s++)
			{
				GameLevelStream stream = streams[s];
				for (int i = 0; i < stream.streamLevels.Count; i++)
				{
					GameLevel level = stream.streamLevels[i];
					levelsList.Add(level);
				}
			}
			return;
		}
	}
}
