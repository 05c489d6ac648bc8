/*
 * Unity component holding one entry's text label, icon, up, down and remove buttons, and the
 * GameLevel it stands for.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.levels;

public class LevelQueueUIEntry : MonoBehaviour 
{
	public TMP_Text levelName;
	public Image levelIcon;
	public Button upButton;
	public Button downButton;
	public Button removeButton;
	public GameLevel level;
}
