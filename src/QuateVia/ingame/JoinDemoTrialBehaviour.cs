/*
 * Ends a demo trial with no animation: the override resets the factory's trial items, then yields
 * a single frame before it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;
using QuateVia.utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class JoinDemoTrialBehaviour : BaseTrialBehaviour
    {
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            baseModule.trialItemFactory.ResetTrialItems();
            yield return null;
        }
    }
}
