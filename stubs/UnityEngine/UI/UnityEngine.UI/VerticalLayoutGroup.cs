// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>Lays its children out in a column in Unity; the stand-in holds the settings.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup()
        {
        }
    }
}
