using System;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using QuateVia.levelselector;

namespace QuateVia.levels
{
	public class GameLevel : IDeepCopyable<GameLevel>
	{
		string          _fullName;
		string          _streamName;
		string          _levelName;
		string          _visibleName;
		public string   templateName;

	    public string   referenceNextFromStream; // if set, the next level is taken from the specified stream
		public string   referenceLevel;
		public string   referenceFile;
        public Dictionary<string, string>   overrideSettingsRawData;
		public List<string> contentRawData;
        internal Dictionary<int, string>   adaptationParamsRawData;
        public float     levelProbabilityMultiplier = 1f;

		/// <summary>
		/// This leaves contentRawData and settings null, so they must be assigned before content is
		/// added or settings are read.
		/// </summary>
		public GameLevel() { }

		public GameLevel(string templateName)
		{
			this.templateName  = templateName;
			this.contentRawData = new List<string>();

			// n.b. We initialize the settings AFTER this.templateName has
			// been set so the template name is copied from GameLevel (as
			// opposed to the default).
			var templateSettings = LevelSettings.GetAddTemplate(templateName);
			// The template is copied so that changes to this level don't alter the shared
			// template.
			this.settings = templateSettings.DeepCopy();

			this.FullName = templateName;
		}

        // Name of level including stream e.g. "future:grupp1"
        public string FullName
		{
			set
			{
				if (_fullName == value)
					return;
				
				_fullName = value;
		
				// Only the first colon splits, and only when it isn't the first character:
				// "future:grupp1" gives stream "future" and level "grupp1", "a:b:c" gives stream
				// "a" and level "b:c", and ":x" gives no stream and level ":x".
				int delim = _fullName.IndexOf(':');
				if (delim > 0)
				{
					_streamName = _fullName.Substring(0, delim);
					_levelName = _fullName.Substring(delim + 1);
				}
				else
				{
					_streamName = string.Empty;
					_levelName = _fullName;
				}
			}
			get { return _fullName; }
		}

		// Name of stream e.g. "future" (or "" if no stream specified)
		public string StreamName
		{
			set 
			{ 
				if (_streamName == value)
					return;
				
				_streamName = value;
				if (string.IsNullOrEmpty(_streamName))
				{
					_fullName = _levelName;
				}
				else 
				{
					_fullName = string.Format("{0}:{1}", _streamName, _levelName); 
				}
			}
			get { return _streamName; }
		}

		// Name of level e.g. "grupp1"
		public string LevelName
		{
			set 
			{ 
				if (_levelName == value)
					return;
				
				_levelName = value;
				if(String.IsNullOrEmpty(_streamName))
				{
					_fullName = _levelName;
				}
				else
				{
					_fullName = string.Format("{0}:{1}", _streamName, _levelName);
				}
			}

			get { return _levelName; }
		}

		public string VisibleName
		{
			set { _visibleName = value; }
			// Setting null brings back the fallback to LevelName.
			get { return null != _visibleName ? _visibleName : LevelName; } // by default equals to short name of level
		}

		public string description { get; set; }

		/// <summary>
		/// Returns true if this game is found levels file controlled by the LevelQueue's logic.
		/// If false, either the levels control logic cannot be found from LevelQueue, or LevelQueue
		/// is not being used in the game.
		/// </summary>
		public bool IsFromLevelQueue { get; set; }

        public LevelSettings          settings                 { get; set; }
        public LevelSettings.AnalysisSettings      analysisSettings      { get { return settings.analysisSettings; } }
        public LevelSettings.AdaptationSettings    adaptationSettings    { get { return settings.adaptationSettings; } }
        public LevelSettings.ModuleSettings        moduleSettings { get { return settings.moduleSettings; } }

		// Support levels are played only after a regular level has failed too many times.
		public bool IsSupportLevel { get { return settings != null && settings.isSupportLevel; } }

		public override string ToString()
		{
			return FullName;
		}

		public virtual bool IsReference()
		{
			// An empty string still counts as a reference; only null doesn't.
			if(null != referenceLevel || null != referenceFile)
				return true;
			return false;
		}
			

		// single instance of content data might have these forms:
		//
        //   file:some-file
		//       level content is listed in 'some-file', one item per line
		//
		// any other data is added to the level content as it is

        public void AddContentRawData(string data)
        {
            data = data.Trim();
            // The prefix check is case-sensitive. Lines from the file are added untrimmed,
            // including empty ones.
            if (data.StartsWith("file:"))
            {
                string filename = data.Substring(5).Trim();
                var lines = ResourceList.Instance.GetText(filename);
                if (!string.IsNullOrEmpty(lines))
                {
                    using (var sr = new StringReader(lines))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            contentRawData.Add(line);
                        }
                    }
                }
                else
                {
                    // A missing or empty file adds nothing to the content.
                    Debug.LogError($"Levels file refers to the file \"{filename}\" but it was not found.");
                }
            }
            else
            {
                contentRawData.Add(data);
            }
        }
			
        private Sprite GetLevelPicture(string spriteName)
        {
            try
            {
                return ResourceList.Instance.GetSprite(spriteName);
            }
            catch(Exception e)
            {
                Debug.LogError("No sprite for level " + FullName);
                throw e;
            }
        }

		public Sprite[] GetLevelPicture(LevelIconCollection iconCollection = null)
		{
		    // The icon is resolved in this order: the level's own setting, then the module's
		    // override, then "LevelIcons/" plus the module name.
		    string levelIconName = this.settings.levelIcon;
            if (levelIconName == null)
                levelIconName = settings.moduleSettings.gameModule.GetOverrideLevelIcon();

            if (levelIconName == null)
                levelIconName = "LevelIcons/" + settings.moduleSettings.gameModule;                

            List<Sprite> spriteList = new List<Sprite>();
            Sprite sprite = null;
		    // The collection is tried first, and the resource list is used when there is no
		    // collection or it has no such icon.
		    if (iconCollection != null && (sprite = iconCollection.GetLevelIcon(levelIconName)) != null)
		    {
                spriteList.Add(sprite);
            }
			else 
			{
                spriteList.Add(GetLevelPicture(levelIconName));
			}

		    if (this.settings.iconOverlay != null)
            {
                sprite = null;
                if (iconCollection != null && (sprite = iconCollection.GetLevelIcon(this.settings.iconOverlay)) != null)
                {
                    spriteList.Add(sprite);
                }
                else
                {
                    spriteList.Add(GetLevelPicture(this.settings.iconOverlay));
                }
            }
		    // The base icon always comes first, and the overlay, when set, second.
		    return spriteList.ToArray();
		}

		/// <summary>
		/// One icon for a level button: the demo icon for a demo level, otherwise the level's own
		/// icon, or missingIcon when the level has no settings or its icon can't be found.
		/// </summary>
		public Sprite GetLevelPicture(LevelIconCollection iconCollection, Sprite missingIcon, Sprite demoIcon)
		{
			if (settings == null)
				return missingIcon;

			if (analysisSettings.levelIntention == LevelIntention.DEMO)
				return demoIcon;

			Sprite sprite = GetLevelPicture(iconCollection)[0];
			return sprite != null ? sprite : missingIcon;
		}

        /// <summary>
        /// Calls to this method are compiled out unless UNITY_EDITOR or
        /// INTEGRATION_TESTS_STANDALONE is defined where it is called.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        [System.Diagnostics.Conditional("INTEGRATION_TESTS_STANDALONE")]
		public void AddTestItems(int numItems)
		{
            string soundFolder = "sound";

            if (LaunchConfig.Instance.gameID == GameID.Stream1) {
                this.settings.trialSettings.soundFolder = "sound/stream1";
            }

            if (this.settings.trialSettings.soundFolder != null) {
                // A folder starting with "sound" is used as given; any other folder is taken as
                // relative to "sound".
                if (this.settings.trialSettings.soundFolder.StartsWith("sound")) {
                    soundFolder = this.settings.trialSettings.soundFolder;
                } else {
                    soundFolder = $"{soundFolder}/{this.settings.trialSettings.soundFolder}";
                }
            }

			var testFiles = ResourceList.Instance.ListSoundsInDirectory(soundFolder, true, false);
		    foreach(var tf in testFiles)
		    {
		        // The item is the file name after the last '/', up to the first '$' or else the
		        // first '.', so "sound/x/cat$2.wav" and "sound/x/cat.wav" both yield "cat".
		        int ibeg = tf.LastIndexOf('/') + 1;
		        int iend = tf.IndexOf('$', ibeg);
		        if(iend < 0)
		            iend = tf.IndexOf('.', ibeg);
		        string item = tf.Substring(ibeg, iend - ibeg);

				// Check that "item" no already exists in list. This allows us to have a test
				// folder with the same sound in different positions
		        if (!contentRawData.Contains(item))
		        {
					contentRawData.Add(item);
					// numItems caps the whole list, including content that was already there, not
					// just the items added here.
					if (contentRawData.Count >= numItems)
						break;
		        }
		    }

		    if (contentRawData.Count > 0)
            {
                Debug.Log("Added " + contentRawData.Count + " test items");
            }
		    else
            {
                Debug.LogWarning("Could not find any items in " + soundFolder + ", faking items");
                // Placeholder items "1" to numItems are added only when the list is still empty
                // after the scan.
                for (int i = 1; i <= numItems; i++)
                    contentRawData.Add(i.ToString());
            }
		}

		public GameLevel DeepCopy()
		{
            // MemberwiseClone shares the collections and settings, so these are copied to keep
            // edits to the copy from reaching the original. Null ones stay null.
            GameLevel copy = (GameLevel)this.MemberwiseClone();

		    if (this.overrideSettingsRawData != null)
		        copy.overrideSettingsRawData = new Dictionary<string, string>(this.overrideSettingsRawData);
            if (this.adaptationParamsRawData != null)
                copy.adaptationParamsRawData = new Dictionary<int, string>(this.adaptationParamsRawData);
            if (this.contentRawData != null)
                copy.contentRawData = new List<string>(this.contentRawData);
            if (this.settings != null)
                copy.settings = settings.DeepCopy();
            return copy;
        }

		public static class AnswerParts
		{
			// Joins the alternative answers of one trial, e.g. the words formed: "ina|kana|yam|ap".
			public const string AlternativeAnswersSeparator = "|";
		}
	}
}
