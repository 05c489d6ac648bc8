/*
 * Base for level summary screens: ShowReward runs the subclass's ShowRewardRoutine as a coroutine
 * on this component, and subclasses also supply PreloadShaders.
 */
using System.Collections;
using QuateVia.ingame;
using QuateVia.levels;
using UnityEngine;

public abstract class LevelSummaryBase : MonoBehaviour
{
    public virtual void ShowReward(GameLevel currentLevel, LevelResultStats resultStats)
    {
        StartCoroutine(ShowRewardRoutine(currentLevel, resultStats));
    }

    public abstract IEnumerator ShowRewardRoutine(GameLevel currentLevel, LevelResultStats resultStats);

    public abstract void PreloadShaders();
}
