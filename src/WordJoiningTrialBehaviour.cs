/*
 * Word joining trial behaviour whose end animation only yields one frame.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WordJoiningTrialBehaviour : BaseTrialBehaviour
{
    protected override IEnumerator PlayTrialEndAnimationRoutine() { yield return null; }
}
