/*
 * Holds the full configuration of one level as nine nested settings objects plus a few top-level
 * strings and flags, with a static registry of named templates. Levels are typically derived from
 * a template with DeepCopy, which gives the copy its own nested settings objects so it can be
 * changed without touching the template. ApplyOverrideSettings then writes string values from a
 * key/value table into fields by reflection. Module and adaptation parameters are stored in
 * enum-keyed dictionaries that are created on first write. Module parameters are read by exact
 * key, adaptation parameters by enum name.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using static QuateVia.ingame.BaseTrialGame;
using QuateVia.levels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Reward = QuateVia.game.Reward;

namespace QuateVia.levels
{
    public class LevelSettings : IDeepCopyable<LevelSettings>
    {
        /// <summary>
        /// Registry of templates keyed by their Name; shared by every LevelSettings instance and
        /// filled through AddTemplate.
        /// </summary>
        static readonly Dictionary<string, LevelSettings> settingTemplates = new Dictionary<string, LevelSettings>();

        public string Name { get; set; }
        public string description;
        public string background;
        public bool inactive = false;
        public bool isSupportLevel = false;
        public string theme;
        public string trainingLevels;
        public string levelIcon;
        public string iconOverlay = null;

        public bool AllowCards
        {
            // True only when analysisSettings.levelIntention is LEVEL; every other intention
            // disallows cards.
            get
            {
                return analysisSettings.levelIntention == LevelIntention.LEVEL;
            }
        }

        /// <summary>
        /// Registering a second template with an existing Name throws instead of replacing the
        /// first; a null Name would make the dictionary lookup throw.
        /// </summary>
        public static void AddTemplate(LevelSettings settings)
        {
            if (settingTemplates.ContainsKey(settings.Name))
                throw new Exception("Template " + settings.Name + " already exists.");
            settingTemplates[settings.Name] = settings;
        }

        /// <summary>
        /// Returns the registered template if there is one; otherwise the result of
        /// LevelTemplates.AddTemplate for that name is returned without being looked up here again.
        /// </summary>
        public static LevelSettings GetAddTemplate(string templateName)
        {
            if (settingTemplates.ContainsKey(templateName))
                return settingTemplates[templateName];
            return LevelTemplates.AddTemplate(templateName);
        }

        public LevelSettings() { }

        /// <summary>
        /// A null or empty name is rejected, since Name is the key used by the template registry.
        /// </summary>
        public LevelSettings(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("Invalid template name.");
            }
            Name = name;
        }

        public ModuleSettings moduleSettings = new ModuleSettings();
        public AdaptationSettings adaptationSettings = new AdaptationSettings();
        public RewardSettings rewardSettings = new RewardSettings();
        public PassSettings passSettings = new PassSettings();
        public AnalysisSettings analysisSettings = new AnalysisSettings();
        public TrialSettings trialSettings = new TrialSettings();
        public ItemSettings itemSettings = new ItemSettings();
        public DemoSettings demoSettings = new DemoSettings();
        public InstructionSettings instructionSettings = new InstructionSettings();

        public class ModuleSettings : IDeepCopyable<ModuleSettings>
        {
            public IngameModule gameModule;
            public IngameModule[] possibleGameModules;
            /// <summary>
            /// Upper bound checked by CheckMaxItems against adaptationSettings.maxItems times
            /// itemCountMultiplier.
            /// </summary>
            public int maxItemsOnScreen = 21;
            /// <summary>
            /// Defaults to ProgressType.None; 0, 1 and 2 select letters, syllables and words.
            /// </summary>
            public int progressType = -1;
            public bool showSpeedFeedback;

            /// <summary>
            /// Values of progressType besides the progress types 0 (letters), 1 (syllables) and 2
            /// (words).
            /// </summary>
            public static class ProgressType
            {
                public const int None = -1;
            }

            /// <summary>
            /// Created on the first AddModuleParam, so it stays null while no parameters are set
            /// and every reader checks for null first.
            /// </summary>
            Dictionary<System.Enum, object> moduleParams;

            public List<int> blacklistedCardIDs;
            public bool HasModuleParams { get { return moduleParams != null && moduleParams.Count > 0; } }

            public ModuleSettings() { }

            /// <summary>
            /// A null key or null value is logged and ignored. An existing entry under the same key
            /// is overwritten.
            /// </summary>
            public void AddModuleParam<T>(System.Enum key, T value)
            {
                if (key == null || value == null)
                {
                    Debug.LogError("Invalid module param " + key + " : " + value);
                    return;
                }

                // The key TrialCorrectFeedBack is stored as TrialCorrectFeedback, so either
                // spelling sets one entry and readers that ask for TrialCorrectFeedback find it.
                if (key.GetType() == typeof(BaseTrialGame.BaseModuleParams))
                {
                    BaseTrialGame.BaseModuleParams baseKey = (BaseTrialGame.BaseModuleParams)(object)key;
                    switch (baseKey)
                    {
                        case BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack:
                            key = BaseTrialGame.BaseModuleParams.TrialCorrectFeedback;
                            break;
                    }
                }

                if (moduleParams == null)
                {
                    moduleParams = new Dictionary<System.Enum, object>();
                }

                moduleParams[key] = value;
            }

            /// <summary>
            /// Lookup is by exact enum key, so a value from a different enum type with the same
            /// name is not found. The stored value is converted to T, so an int 3 read as float
            /// gives 3f; a value that cannot be converted makes Convert.ChangeType throw.
            /// </summary>
            public T GetModuleParam<T>(System.Enum key, T defaultValue)
            {
                if (moduleParams != null && moduleParams.ContainsKey(key))
                {
                    object value = moduleParams[key];
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                return defaultValue;
            }

            /// <summary>
            /// The array, dictionary and list are copied into new containers, so adding or removing
            /// entries on the copy leaves the original intact. Values stored in the parameter
            /// dictionary are still shared.
            /// </summary>
            public ModuleSettings DeepCopy()
            {
                ModuleSettings copy = new ModuleSettings();
                copy.gameModule = gameModule;
                copy.maxItemsOnScreen = maxItemsOnScreen;
                copy.showSpeedFeedback = showSpeedFeedback;
                copy.progressType = this.progressType;
                if (possibleGameModules != null)
                    copy.possibleGameModules = (IngameModule[])possibleGameModules.Clone();
                if (moduleParams != null)
                    copy.moduleParams = new Dictionary<System.Enum, object>(moduleParams);
                if (blacklistedCardIDs != null)
                    copy.blacklistedCardIDs = new List<int>(blacklistedCardIDs);
                return copy;
            }

            /// <summary>
            /// Exact-key check, matching how GetModuleParam looks values up.
            /// </summary>
            public bool HasSetting(Enum key)
            {
                return moduleParams != null && moduleParams.ContainsKey(key);
            }
        }

        public class AdaptationSettings : IDeepCopyable<AdaptationSettings>
        {
            public AdaptationType adaptation;
            public int trialCount;
            public int maximumTrialCount;
            /// <summary>
            /// Read together with trialCount and maximumTrialCount by the code that decides when a
            /// level ends.
            /// </summary>
            public bool CountOnlyCorrectTrialsForLevelEnding = false;
            public int practiceTrialsInBeginning = 0;

            /// <summary>
            /// Keys may come from different enum types; readers match them by name, not by type.
            /// </summary>
            protected Dictionary<System.Enum, object> adaptationParams;
            public int maxItems = 8, minItems = 2;
            public int itemCountMultiplier = 1;

            public bool HasAdaptationParams { get { return adaptationParams != null && adaptationParams.Count > 0; } }

            public AdaptationSettings() { }

            /// <summary>
            /// A null key or value is logged and ignored. The dictionary is created on the first
            /// valid call.
            /// </summary>
            public virtual void AddAdaptationParam<T>(System.Enum key, T value)
            {
                if (key == null || value == null)
                {
                    Debug.LogError("Invalid adaptation param " + key + " : " + value);
                    return;
                }

                if (adaptationParams == null)
                {
                    adaptationParams = new Dictionary<System.Enum, object>();
                }
                else
                { // check if there is a element with the same name as the Enum

                    // there is an exception making: AddAdaptationParam(AdaptationParameter.CanvasSize, CanvasSize.PENTOMINO_TABLESIZED_2)
                    // and in the level description file next to CanvasSize there is: AddItemParam 'CANVAS_SIZE' = '<valid pentomino ONLY CanvasSize>'
                    // if the seconda parameter was not in the same enum the assignament collides (because do not recognize as the same type)
                    // and there is an error applying the default value

                    System.Enum found = null;
                    string skey = key.ToString();
                    foreach (var item in this.adaptationParams)
                    {
                        // Looks for an entry whose key has the same name but a different enum
                        // type. It is removed before the new value is stored, so
                        // GetAdaptationParam, which matches by name, does not pick up the older
                        // value. Only the first such entry is removed.
                        if (item.Key.GetType() != key.GetType() && item.Key.ToString().Equals(skey))
                        {
                            found = item.Key;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        adaptationParams.Remove(found);
                    }
                }

                // A key of the same enum type and value is simply overwritten here.
                adaptationParams[key] = value;
            }

            /// <summary>
            /// Calls are compiled in only in the Unity editor. Warns once for each adaptation
            /// parameter name that appears under more than one enum type, because
            /// GetAdaptationParam would return whichever of them it meets first.
            /// </summary>
            [Conditional("UNITY_EDITOR")]
            public void VerifyAdaptationParamNames(string levelName)
            {
                if (HasAdaptationParams)
                {
                    var enumNames = new HashSet<string>();
                    foreach (var kvp in adaptationParams)
                    {
                        string enumName = kvp.Key.ToString();
                        if (enumNames.Contains(enumName))
                        {
                            Debug.LogWarning("Adaptation params for <color=lightblue>#" + levelName + "</color> already contains <color=lightblue>'" + enumName + "'</color>! They're of different enum, but same name. This may cause problems if the values differ!");
                        }
                        enumNames.Add(enumName);
                    }
                }
            }

            /// <summary>
            /// Matches keys by ToString, so CanvasSize from any enum type finds the stored value.
            /// The first match in dictionary enumeration order wins.
            /// </summary>
            public T GetAdaptationParam<T>(System.Enum key, T defaultValue)
            {
                if (adaptationParams != null)
                {
                    foreach (var kvp in adaptationParams)
                    {
                        // compare by name, because different enums are allowed !!
                        if (kvp.Key.ToString() == key.ToString())
                        {
                            object ret = kvp.Value;
                            // When T is object, the stored value is returned unconverted, so
                            // callers can read values that Convert.ChangeType does not handle.
                            if (typeof(T) == typeof(object))
                            {
                                return (T)ret;
                            }
                            // Converts, for example, a stored int 2 to a requested long or float;
                            // a value that cannot be converted makes Convert.ChangeType throw.
                            return (T)Convert.ChangeType(ret, typeof(T));
                        }
                    }
                }
                return defaultValue;
            }

            /// <summary>
            /// Every scalar field is copied explicitly. The parameter dictionary gets a new
            /// container but shares its values with the original.
            /// </summary>
            public AdaptationSettings DeepCopy()
            {
                AdaptationSettings copy = new AdaptationSettings();
                copy.adaptation = adaptation;
                copy.trialCount = trialCount;
                copy.practiceTrialsInBeginning = this.practiceTrialsInBeginning;
                copy.CountOnlyCorrectTrialsForLevelEnding = this.CountOnlyCorrectTrialsForLevelEnding;
                copy.maximumTrialCount = maximumTrialCount;
                copy.maxItems = maxItems;
                copy.minItems = minItems;
                copy.itemCountMultiplier = itemCountMultiplier;
                if (adaptationParams != null)
                    copy.adaptationParams = new Dictionary<System.Enum, object>(adaptationParams);
                return copy;
            }


            /// <summary>
            /// Returns null, not an empty list, when no parameters are set, so callers must handle
            /// null. Each entry is logged as its key name and its value's ToString.
            /// </summary>
            public List<LogEventParameter> GetLoggableAdaptationParams()
            {
                if (adaptationParams != null && adaptationParams.Count > 0)
                {
                    List<LogEventParameter> retval = new List<LogEventParameter>();
                    foreach (var param in adaptationParams)
                    {
                        retval.Add(new LogEventParameter(param.Key.ToString(), param.Value.ToString()));
                    }
                    return retval;
                }
                return null;
            }

            /// <summary>
            /// Uses the exact key, unlike GetAdaptationParam, so this can return false while a
            /// same-named key from another enum type still yields a value there.
            /// </summary>
            public bool HasSetting(Enum key)
            {
                return adaptationParams != null && adaptationParams.ContainsKey(key);
            }
        }

        public class PassSettings : IDeepCopyable<PassSettings>
        {
            public LevelPassType levelPassType = LevelPassType.Always;
            public int levelPassParameter;
            public int skipLevelAfterTries;
            public int maxMistakesPerItem;
            public float levelTimeOut;
            public bool strictLevelTimeOut;
            /// <summary>
            /// Pause timeouts default to 300 for the level and 15 for a trial, in the same unit as
            /// the other timeout fields.
            /// </summary>
            public float levelPauseTimeout = 300;
            public float trialPauseTimeout = 15;
            public float desiredContentTime;
            public bool unplayableAfterPassed;
            public bool unplayableAfterMaxStars;

            public PassSettings() { }

            /// <summary>
            /// Every field is a value type, so MemberwiseClone already gives an independent copy.
            /// </summary>
            public PassSettings DeepCopy()
            {
                return (PassSettings)MemberwiseClone();
            }
        }

        public class RewardSettings : IDeepCopyable<RewardSettings>
        {
            public Reward.RewardType rewardType;
            public string rewardParameter;
            public ScoreMeterType scoreMeterType;
            public ScoreMeterProgressType scoreMeterProgressType;

            public RewardSettings() { }

            /// <summary>
            /// Fields are enums and an immutable string, so a memberwise clone is a complete copy.
            /// </summary>
            public RewardSettings DeepCopy()
            {
                return (RewardSettings)MemberwiseClone();
            }
        }

        public class AnalysisSettings : IDeepCopyable<AnalysisSettings>
        {
            public LevelIntention levelIntention;
            public AnalysisMethod analysisMethod;
            public string analysisType;
            public ContentType contentType;
            public bool logItems = true;

            public AnalysisSettings() { }

            /// <summary>
            /// Only enums, a string and a bool, so MemberwiseClone yields an independent copy.
            /// </summary>
            public AnalysisSettings DeepCopy()
            {
                return (AnalysisSettings)MemberwiseClone();
            }
        }

        public class TrialSettings : IDeepCopyable<TrialSettings>
        {
            public bool hourglassVisible;
            public float trialTimeout;
            /// <summary>
            /// Defaults to 100 replays per trial.
            /// </summary>
            public int allowedSoundReplays = 100;
            public bool fadeTexts;
            public bool adaptiveTimeout;
            public float trialTimeoutDelay;
            public double automatedReplayStimuliTime;
            public float autoPauseTime;
            public string soundFolder;
            public string imageFolder;

            public TrialSettings() { }

            /// <summary>
            /// Fields are numbers, flags and strings, so a memberwise clone is a complete copy.
            /// </summary>
            public TrialSettings DeepCopy()
            {
                return (TrialSettings)MemberwiseClone();
            }
        }

        public class ItemSettings : IDeepCopyable<ItemSettings>
        {
            public string font;
            public ItemCase overrideItemCase;
            public bool allowChangeItemCase = true;

            public ItemSettings() { }

            /// <summary>
            /// Holds a string, an enum and a bool, so MemberwiseClone needs no further copying.
            /// </summary>
            public ItemSettings DeepCopy()
            {
                return (ItemSettings)MemberwiseClone();
            }
        }

        public class DemoSettings : IDeepCopyable<DemoSettings>
        {
            public string demoSequence;
            public string joinDemo;
            public string demoLevel;
            public string demoInstructions;

            public DemoSettings() { }

            /// <summary>
            /// True when any of joinDemo, demoLevel or demoSequence is non-empty; demoInstructions
            /// alone does not count as a demo.
            /// </summary>
            public bool HasDemo { get { return !string.IsNullOrEmpty(joinDemo) || !string.IsNullOrEmpty(demoLevel) || !string.IsNullOrEmpty(demoSequence); } }

            /// <summary>
            /// All fields are strings, so the memberwise clone is independent of the original.
            /// </summary>
            public DemoSettings DeepCopy()
            {
                return (DemoSettings)MemberwiseClone();
            }
        }

        public class InstructionSettings : IDeepCopyable<InstructionSettings>
        {
            public string instructionSounds;
            public string instructionsText;
            public InstructorType instructorType = InstructorType.Default;
            public bool repeatInstructionsEveryTrial;

            public InstructionSettings() { }

            /// <summary>
            /// Strings, an enum and a bool only, so MemberwiseClone is enough.
            /// </summary>
            public InstructionSettings DeepCopy()
            {
                return (InstructionSettings)MemberwiseClone();
            }
        }

        /// <summary>
        /// A null table leaves the settings unchanged. Keys are applied in enumeration order. The
        /// first failing key stops processing, and keys applied before it stay applied.
        /// </summary>
        public virtual void ApplyOverrideSettings(Dictionary<string, string> overrideSettingsRawData)
        {
            if (overrideSettingsRawData == null)
                return;

            foreach (var kvp in overrideSettingsRawData)
            {
                try
                {
                    int dotIndex = kvp.Key.IndexOf('.');
                    FieldInfo fi = null;
                    FieldInfo cfi = null;
                    object targetClass = this;
                    // A key such as "passSettings.levelTimeOut" is split at its first dot. The
                    // part before the dot names a field of this object holding a nested settings
                    // instance, and the rest names a field of that instance. An unknown section
                    // makes fi null, and the resulting exception is reported below.
                    if (dotIndex > 0)
                    {
                        string section = kvp.Key.Substring(0, dotIndex);
                        string variable = kvp.Key.Substring(dotIndex + 1);
                        fi = this.GetType().GetField(section);
                        targetClass = fi.GetValue(this);
                        cfi = fi.FieldType.GetField(variable);
                    }
                    else
                    {
                        // A key without a dot is first tried as a field of this object. Name is a
                        // property, so it cannot be set this way.
                        cfi = this.GetType().GetField(kvp.Key);

                        if (cfi == null)
                        {   // backwards compatibility
                            // Falls back to searching every public instance field's type for a
                            // field of that name, so "levelTimeOut" alone reaches passSettings.
                            // The first type that declares such a field is used.
                            foreach (var field in typeof(LevelSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
                            {
                                if (field.IsPublic && !field.IsStatic)
                                {
                                    var value = field.FieldType.GetField(kvp.Key);
                                    if (value != null)
                                    {
                                        targetClass = field.GetValue(this);
                                        cfi = (FieldInfo)value;
                                        break;
                                    }
                                }
                            }

                            if (cfi == null)
                                throw new InvalidOperationException("Could not find key " + kvp.Key);
                        }
                    }
                    var type = cfi.FieldType;
                    // Dictionary values are written as "a=1|b=2". Empty segments between bars are
                    // skipped. A segment without '=' throws. In "a=1=2" only "1" is kept.
                    if (type == typeof(Dictionary<string, string>))
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        var splitted = kvp.Value.Split('|');
                        foreach (var pair in splitted)
                        {
                            if (pair.Length == 0) continue;
                            var kvpStr = pair.Split('=');
                            dict[kvpStr[0]] = kvpStr[1];
                        }

                        var sourceDict = (Dictionary<string, string>)cfi.GetValue(targetClass);
                        // With no existing dictionary the parsed one is stored; otherwise the
                        // parsed pairs are merged into the existing one with AddRange.
                        if (sourceDict == null)
                        {
                            cfi.SetValue(targetClass, dict);
                        }
                        else
                        {
                            sourceDict.AddRange(dict);
                            cfi.SetValue(targetClass, sourceDict);
                        }
                    }
                    else if (type.IsEnum)
                    {
                        // Enum.Parse accepts a member name or its numeric value and is
                        // case-sensitive, so "always" does not match Always.
                        cfi.SetValue(targetClass, System.Enum.Parse(type, kvp.Value));
                    }
                    else
                    {
                        // Remaining types go through Convert.ChangeType, which parses numbers with
                        // the current culture, so the decimal separator of a value like "1.5"
                        // matters.
                        cfi.SetValue(targetClass, Convert.ChangeType(kvp.Value, type));
                    }
                }
                catch (Exception e)
                {
                    // The original exception is logged in full; the rethrown one adds the key and
                    // raw value so the failing entry can be identified.
                    UnityEngine.Debug.LogException(e);
                    throw new Exception("Error parsing override settings: " + kvp.Key + " : " + kvp.Value + " " + e.Message);
                }
            }
        }


        public LevelSettings DeepCopy()
        {
            // MemberwiseClone copies Name, the strings and the flags. Each nested settings object
            // is then replaced with its own DeepCopy, so changes to the copy's sections do not
            // reach the template.
            LevelSettings copy = (LevelSettings)MemberwiseClone();
            copy.adaptationSettings = adaptationSettings.DeepCopy();
            copy.moduleSettings = moduleSettings.DeepCopy();
            copy.passSettings = passSettings.DeepCopy();
            copy.trialSettings = trialSettings.DeepCopy();
            copy.analysisSettings = analysisSettings.DeepCopy();
            copy.demoSettings = demoSettings.DeepCopy();
            copy.rewardSettings = rewardSettings.DeepCopy();
            copy.instructionSettings = instructionSettings.DeepCopy();
            copy.itemSettings = itemSettings.DeepCopy();
            return copy;
        }

        /// <summary>
        /// Calls are compiled in only for development builds. For example, maxItems 8 with
        /// itemCountMultiplier 3 needs 24 items, which exceeds the default maxItemsOnScreen of 21
        /// and logs a warning.
        /// </summary>
        [Conditional("DEVELOPMENT_BUILD")]
        internal void CheckMaxItems()
        {
            if (adaptationSettings.maxItems * adaptationSettings.itemCountMultiplier > moduleSettings.maxItemsOnScreen)
            {
                Debug.LogWarning(string.Format("{0} cannot handle {1} * {2} items on the screen (max {3}), adaptationSettings.maxItems or adaptationSettings.itemMultiplier should be reduced.",
                    moduleSettings.gameModule, adaptationSettings.maxItems, adaptationSettings.itemCountMultiplier, moduleSettings.maxItemsOnScreen));
            }
        }
    }
}
