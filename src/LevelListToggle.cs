/*
 * Click handler that asks the active level selector module to open its level-list cheat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.levelselector;

public class LevelListToggle : MonoBehaviour
{
    public void OnClick()
    {
        GameModule.FindModule<BaseLevelSelector>().ProcessLevelCheat();
    }
}
