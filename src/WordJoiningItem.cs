/*
 * Per-button data linking a word item, its partner, background and dots.
 */
using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.UI;

public class WordJoiningItem : MonoBehaviour
{
    public TrialItem item;
    public TrialItem pair;

    public Image textBackground;
    public GameObject leftDot;
    public GameObject rightDot;


}
