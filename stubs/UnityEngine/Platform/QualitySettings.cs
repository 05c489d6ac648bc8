// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    /// <summary>Unity's six default quality levels; the level and vSyncCount are kept, nothing else changes.</summary>
    public sealed class QualitySettings : Object
    {
        private static readonly string[] LevelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = LevelNames.Length - 1;

        public static string[] names
        {
            get { return (string[])LevelNames.Clone(); }
        }

        public static int vSyncCount { get; set; } = 1;

        /// <summary>The start values again (for the stand-in's reset).</summary>
        internal static void Reset()
        {
            level = LevelNames.Length - 1;
            vSyncCount = 1;
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index >= 0 && index < LevelNames.Length)
            {
                level = index;
            }
        }
    }
}
