// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine.Analytics
{
    /// <summary>Unity Analytics: nothing is sent; every call reports Ok.</summary>
    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserGender(Gender gender)
        {
            return AnalyticsResult.Ok;
        }
    }

    public enum Gender
    {
        Male = 0,
        Female = 1,
        Unknown = 2,
    }
}
