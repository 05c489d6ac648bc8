/*
 * Story book component with a private click handler.
 */
using UnityEngine;

public class StoryBook : MonoBehaviour
{
    private void OnClick()
    {
        throw new System.NotImplementedException("Story book not implemented");
    }
}
