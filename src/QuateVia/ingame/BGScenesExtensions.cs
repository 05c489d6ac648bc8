using UnityEngine;
using System.Collections.Generic;
using QuateVia.ValtaNix;

namespace QuateVia.ingame
{
public static class BGScenesExtensions
{
    /// <summary>
    /// Has flag extension:
    /// Detect if named flag is marked for background
    /// </summary>
    /// <param name="scenes">Scenes.</param>
    /// <param name="sceneToCheck">Scene to check.</param>
    public static bool HasFlag(this BackgroundScene scenes, BackgroundScene sceneToCheck)
    {
        // True if any bit of sceneToCheck is set. An enum value of 0 never matches.
        return (scenes & sceneToCheck) != 0;
    }

    /// <summary>
    /// Extract all flags (single backgrounds) from this enum call as list
    /// </summary>
    /// <returns>The flags as a list of background scenes</returns>
    /// <param name="scenes">Scenes</param>
    public static List<BackgroundScene> GetFlaggedScenes(this BackgroundScene scenes)
	{
		List<BackgroundScene> returnList = new List<BackgroundScene>();
		
		// Every defined enum value is tested, so combined values defined in the enum are returned
		// as well as single flags.
		BackgroundScene[] array = (BackgroundScene[]) System.Enum.GetValues(typeof(BackgroundScene));
		
		foreach(BackgroundScene item in array) {
			if(HasFlag(scenes, item)) {
				returnList.Add(item);
			}
		}
		
		return returnList;
	}
}
}
