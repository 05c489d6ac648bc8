/*
 * Runs a demo trial that presents two options in turn. GenerateTrial builds a UI object for each
 * trial item, starting with hidden text and a disabled image, and starts TrialRoutine. That
 * routine first shows each option alone while its sound plays, then shows both with the one that
 * is not playing dimmed, and finally reveals both and enables the forward button. PlayAndWait
 * paces each step on sound playback. ForwardClick hides the button and ends the trial, so the
 * trial can only advance after the routine has finished.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.demo
{
    public class MinimalPairDemo : BaseTrialGame
    {
        [Header("MinimalPairDemo")] [SerializeField]
        private Color normalColor = Color.white;

        /// <summary>
        /// These are the same white as normalColor with lower alpha: half transparent for a dimmed
        /// option and fully transparent for a hidden one.
        /// </summary>
        [SerializeField] private Color disabledColor = new Color(1f, 1f, 1f, .5f);
        [SerializeField] private Color hiddenColor = new Color(1f, 1f, 1f, 0);

        /// <summary>
        /// The list is reused across trials. It is cleared in GenerateTrial, and TrialRoutine reads
        /// its first two entries.
        /// </summary>
        private List<UITrialObject> trialObjects = new List<UITrialObject>(2);

        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial(.2f);
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("MinimalPairDemo");
            level.settings.trialSettings.imageFolder = "graphics/kestokuvat";
            level.AddContentRawData("kä{r}y(käry) kä{rr}y(kärry)");
            level.AddContentRawData("ra{pp}u(rappu_modified_by_artist) ra{p}u(rapu)");
            level.AddContentRawData("u{l} u{ll}");
            level.AddContentRawData("fi{n} fi{nn}");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // A copy of the trial's items is iterated and returned, so the caller gets a separate
            // list from activeTrial.Items.
            List<TrialItem> items = new List<TrialItem>(activeTrial.Items);
            trialObjects.Clear();

            foreach (TrialItem item in items)
            {
                UITrialObject uiObject = trialItemFactory.CreateItem(item) as UITrialObject;
                trialObjects.Add(uiObject);
                uiObject.text.color = hiddenColor;
                // The image starts disabled until TrialRoutine enables it. A sprite that cannot be
                // found deactivates the image's GameObject, so enabling the component later shows
                // nothing for that option.
                uiObject.itemImage.enabled = false;
                if (!string.IsNullOrEmpty(item.Image))
                {
                    uiObject.itemImage.sprite = ResourceList.Instance.GetSprite(item.Image);
                    if (uiObject.itemImage.sprite == null)
                    {
                        uiObject.itemImage.gameObject.SetActive(false);
                    }
                }
            }

            // The routine keeps running after this method returns, so the items are returned
            // before any sound plays.
            StartCoroutine(TrialRoutine());
            return items;
        }

        IEnumerator TrialRoutine()
        {
            // Both waits are created once and reused for every yield in the routine and in
            // PlayAndWait.
            WaitForSeconds smallWait = new WaitForSeconds(0.1f);
            WaitForSeconds longWait = new WaitForSeconds(0.8f);
            yield return smallWait;

            // First highlight the first option, then the second option
            UITrialObject uiObject1 = trialObjects[0];
            // This needs at least two items in the trial; with fewer, indexing trialObjects
            // throws.
            UITrialObject uiObject2 = trialObjects[1];

            uiObject1.text.color = normalColor;
            uiObject2.text.color = hiddenColor;
            uiObject1.itemImage.enabled = true;
            uiObject2.itemImage.enabled = false;

            // Yielding the nested coroutine holds this routine until the sound has finished or the
            // fallback wait has passed.
            yield return StartCoroutine(PlayAndWait(uiObject1.Item.FirstItemSound, smallWait, longWait));

            yield return longWait;

            uiObject1.text.color = hiddenColor;
            uiObject2.text.color = normalColor;
            uiObject1.itemImage.enabled = false;
            uiObject2.itemImage.enabled = true;

            yield return StartCoroutine(PlayAndWait(uiObject2.Item.FirstItemSound, smallWait, longWait));

            yield return longWait;
            // Then highlight one by one, first option then second
            for (int i = 0; i < 1; i++)
            {
                // In this phase both options stay visible: the one whose sound plays is shown in
                // full colour and the other is dimmed.
                uiObject1.text.color = normalColor;
                uiObject2.text.color = disabledColor;
                uiObject1.itemImage.enabled = true;
                uiObject1.itemImage.color = Color.white;
                uiObject2.itemImage.enabled = true;
                uiObject2.itemImage.color = disabledColor;

                yield return StartCoroutine(PlayAndWait(uiObject1.Item.FirstItemSound, smallWait, longWait));

                yield return smallWait;

                uiObject1.text.color = disabledColor;
                uiObject1.itemImage.color = disabledColor;


                yield return longWait;

                uiObject1.text.color = disabledColor;
                uiObject1.itemImage.color = disabledColor;
                uiObject2.text.color = normalColor;
                uiObject2.itemImage.color = Color.white;

                yield return StartCoroutine(PlayAndWait(uiObject2.Item.FirstItemSound, smallWait, longWait));

                yield return smallWait;

                uiObject2.text.color = disabledColor;
                uiObject2.itemImage.color = disabledColor;
                yield return longWait;
            }

            // At the end both options are restored to full colour so the player sees both before
            // moving on.
            uiObject1.text.color = normalColor;
            uiObject2.text.color = normalColor;
            uiObject1.itemImage.color = Color.white;
            uiObject2.itemImage.color = Color.white;

            // The forward button is enabled only here, after the whole presentation has finished.
            forwardButton.SetActive(true);
        }

        IEnumerator PlayAndWait(RandomSound itemSound, WaitForSeconds smallWait, WaitForSeconds longWait)
        {
            if (itemSound != null)
            {
                trialSoundEngine.LoadAndPlay(itemSound.GetRandomSound(), 1.0f);
                // Polls every 0.1 seconds until the sound engine stops, so the caller resumes at
                // most about 0.1 seconds after playback ends.
                while (trialSoundEngine.IsPlaying())
                {
                    yield return smallWait;
                }
            }
            else
            {
                // If the item has no sound, the routine waits 0.8 seconds so the presentation
                // keeps its pace.
                yield return longWait;
            }
        }

        public void ForwardClick()
        {
            // The button is hidden first, so a second click cannot end the trial again.
            forwardButton.SetActive(false);
            trialBehaviour.EndTrial();
        }
    }
}
