// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    public class Handheld
    {
        /// <summary>A desktop has nothing to vibrate.</summary>
        public static void Vibrate()
        {
        }
    }
}
