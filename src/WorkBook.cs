/*
 * Starts the first level from the linked selector's FindNextPlayLevels, which is the queued level
 * when one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia.sound;
using QuateVia.levelselector;

public class WorkBook : MonoBehaviour
{
    public BaseLevelSelector levelSelector;


    private void OnClick()
    {
        levelSelector.StartLevel(levelSelector.FindNextPlayLevels()[0]);
    }
}
