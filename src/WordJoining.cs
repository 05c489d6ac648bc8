/*
 * Pair-matching game. Trial items come in consecutive pairs: even indexes go shuffled into the
 * left column and odd ones into the right, and the player joins a word to its partner with two
 * clicks. PairClickFirst holds the first click. A second click on the partner locks both buttons,
 * draws a line between their dots and ends the trial. Clicking the same item again deselects it,
 * and any other item marks both red, blocks input for a second and replays the level instructions.
 * Items stay visible after a trial and are destroyed in the ending animation.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WordJoining : BaseTrialGame
{

    [SerializeField]
    GameObject leftItems;
    [SerializeField]
    GameObject rightItems;
    /// <summary>
    /// Holds the first item of the pending pair; it is null when no selection is open and is reset
    /// after every second click.
    /// </summary>
    BaseTrialObject PairClickFirst;

    [SerializeField]
    CanvasGroup itemsCanvas;

    protected override void Awake()
    {
        base.Awake();
        LevelTimeOutEvent += LevelTimedOut;
    }

    public override GameLevel GetLevelForTesting()
    {
        GameLevel level = null;
        // level is always null at this point, so the fixed three-line level is always returned.
        if (level == null)
        {
            level = new GameLevel("EkapeliSynonyms");
            level.contentRawData.Add("mato, liero");
            level.contentRawData.Add("risu, oksa");
            level.contentRawData.Add("pimeä, hämärä");
        }

        return level;
    }

    protected override void OnPauseInternal(bool value, PauseCause cause)
    {
        // Both columns are rebuilt on every pause change so item positions are recalculated.
        LayoutRebuilder.ForceRebuildLayoutImmediate(leftItems.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(rightItems.GetComponent<RectTransform>());
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
        // If objects already exist, the current items are returned and no second set is created.
        if (trialItemFactory.activeTrialObjects.Count > 0)
        {
            return activeTrial.Items;
        }
        // Copies the items so the returned list is separate from activeTrial.Items.
        var trialItems = new List<TrialItem>(activeTrial.Items);

        List<BaseTrialObject> leftGroup = new List<BaseTrialObject>();
        List<BaseTrialObject> rightGroup = new List<BaseTrialObject>();

        for (int i = 0; i < trialItems.Count; i++)
        {
            var trialItem = trialItems[i];
            Debug.Log(trialItem.name);
            var item = trialItemFactory.CreateItem(trialItem);

            Button button = item.GetComponentInChildren<Button>();
            // The handler captures this iteration's item, so each button reports its own object.
            button.onClick.AddListener(() =>
            {
                WordJoiningItem wordjoiningitem = item.GetComponent<WordJoiningItem>();
                if (PairClickFirst == null)
                {
                    
                    PairClickFirst = item;
                    WordJoiningItem PairClickFirstScript = PairClickFirst.GetComponent<WordJoiningItem>();
                    Image PairClickFirstBG = PairClickFirstScript.textBackground;
                    PairClickFirstBG.color = new Color32(101, 230, 255, 255);
                    Debug.Log("Clicked " + wordjoiningitem.item.name);
                }
                else
                {
                    WordJoiningItem PairClickFirstScript = PairClickFirst.GetComponent<WordJoiningItem>();
                    Image PairClickFirstBG = PairClickFirstScript.textBackground;
                    Image itemBG = wordjoiningitem.textBackground;
                    // A match means the first item is the second item's partner. Because pairs are
                    // set in both directions, the click order does not matter.
                    if (PairClickFirstScript.item == wordjoiningitem.pair)
                    {
                        PairClickFirstScript.GetComponentInChildren<Button>().interactable = false;

                        item.GetComponentInChildren<Button>().interactable = false;

                        CreateLine(PairClickFirstScript, wordjoiningitem);

                        PairClickFirstBG.color = new Color32(167, 255, 156, 255);

                        itemBG.color = new Color32(167, 255, 156, 255);

                        UpdateTrialResult(true);
                        CorrectClicked(item.gameObject, 1, true);
                        
                        trialBehaviour.EndTrial();
                    }
                    else if (PairClickFirstScript.item == wordjoiningitem.item)
                    {
                        // Clicking the already selected item only clears its highlight.
                        PairClickFirstBG.color = Color.white;
                    }
                    else
                    {
                        // Input is blocked while both items show red. EnableItems restores it
                        // after 1 s of real time and whitens every item that is still open.
                        itemsCanvas.interactable = false;
                        PairClickFirstBG.color = Color.red;
                        itemBG.color = Color.red;
                        StartCoroutine(EnableItems(1f));
                        UpdateTrialResult(false);
                        WrongClicked(item.gameObject);
                        StartCoroutine(PlayLevelInstructionsDelayed(1f));
                    }
                    // All three branches reach this line, so every second click closes the
                    // selection.
                    PairClickFirst = null;
                }

            });

            WordJoiningItem joiningItem = item.GetComponent<WordJoiningItem>();

            joiningItem.item = trialItem;

            // An even index i pairs with i+1 and an odd one with i-1, so items must come in an
            // even count. For example, A,B,C,D gives the pairs A-B and C-D.
            if (i % 2 == 0)
            {
                joiningItem.pair = trialItems[i + 1];
                // Left items hide their left dot, so the dot facing the other column stays
                // visible.
                joiningItem.leftDot.SetActive(false);
                leftGroup.Add(item);
            }
            else
            {
                joiningItem.pair = trialItems[i - 1];
                joiningItem.rightDot.SetActive(false);
                rightGroup.Add(item);
                // The item is reparented again after shuffling, and that later step sets the order
                // shown.
                item.transform.SetParent(rightItems.transform, false);
            }
        }

        // SetParent appends each object as the last child, so reparenting in shuffled order makes
        // the shuffle the display order.
        leftGroup.Shuffle();
        foreach (var leftObj in leftGroup)
            leftObj.transform.SetParent(leftItems.transform, false);
        rightGroup.Shuffle();
        foreach (var rightObj in rightGroup)
            rightObj.transform.SetParent(rightItems.transform, false);
        LayoutRebuilder.ForceRebuildLayoutImmediate(leftItems.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(rightItems.GetComponent<RectTransform>());

        return trialItems;
    }

    IEnumerator PlayLevelInstructionsDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayLevelInstructions(() =>
        {
            //do nothing
        });
    }

    /// <summary>
    /// Draws with the first item's LineRenderer, using whichever dot is active on each item. Both
    /// world positions are converted into the first item's local RectTransform space.
    /// </summary>
    static void CreateLine(WordJoiningItem i1, WordJoiningItem i2)
    {
        LineRenderer l1 = i1.GetComponent<LineRenderer>();
        l1.enabled = true;

        RectTransform canvasTransform = i1.GetComponent<RectTransform>();

        GameObject relevantPoints1 = i1.leftDot.activeInHierarchy ? i1.leftDot : i1.rightDot;

        GameObject relevantPoints2 = i2.leftDot.activeInHierarchy ? i2.leftDot : i2.rightDot;

        l1.SetPosition(0, canvasTransform.InverseTransformPoint(relevantPoints1.transform.position));

        l1.SetPosition(1, canvasTransform.InverseTransformPoint(relevantPoints2.transform.position));
    }

    /// <summary>
    /// Only yields one frame, so trial items are not hidden at trial end.
    /// </summary>
    internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
    {
        yield return null;
    }

    IEnumerator EnableItems(float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);
        itemsCanvas.interactable = true;
        foreach (var trialObject in trialItemFactory.activeTrialObjects)
        {
            // Matched items have disabled buttons and keep their green background, so only open
            // items go back to white.
            if (trialObject.GetComponentInChildren<Button>().interactable)
                trialObject.GetComponent<WordJoiningItem>().textBackground.color = Color.white;
        }
    }

    /// <summary>
    /// This override is empty, so a wrong pair records no item mistake here.
    /// </summary>
    protected override void RecordItemMistake()
    {
    }

    /// <summary>
    /// Waits a second, destroys every active trial object, then runs the base ending routine.
    /// </summary>
    protected override IEnumerator PlayEndingAnimationRoutine()
    {
        yield return new WaitForSeconds(1);

        //Destroy UIStuff
        foreach (var trialObject in trialItemFactory.activeTrialObjects)
        {
            Destroy(trialObject.gameObject);
        }
        yield return base.PlayEndingAnimationRoutine();
    }

    /// <summary>
    /// A timeout is only logged here.
    /// </summary>
    void LevelTimedOut()
    {
        Debug.Log("TIMEOUT!");
    }
}
