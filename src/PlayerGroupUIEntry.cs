/*
 * Unity component that holds a toggle, two text fields, a PlayerGroup and a selection-changed
 * flag, with no logic of its own.
 */
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerGroupUIEntry : MonoBehaviour
{
    public CustomCheckmarkToggle toggle;
    public TMP_Text groupName;
    public TMP_Text infoText;
    public PlayerGroup Group { get; set; }
    public bool SelectionChanged { get; set; }
}
