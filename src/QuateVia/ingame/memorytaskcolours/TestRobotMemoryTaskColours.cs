/*
 * Plays the colour memory task automatically: every 0 to 0.5 seconds it clicks any clickable
 * object it can, or else picks a trial object and either clicks it or submits the trial through
 * the flower button.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class TestRobotMemoryTaskColours : TestRobot
    {
        private GameObject flower;
        public override void Awake()
        {
            base.Awake();
            // The flower is looked up once by name, so it must exist when Awake runs.
            flower = GameObject.Find("Flower");
        }
        protected override IEnumerator TryToFindTargetAnswer()
        {
            while (true)
            {
                if (trialBehaviour != null)
                {
                    var clicked = false;
                    clicked = ClickRandomClickable(); //try to click any clickable object
                    if (!clicked)
                    {
                        // performanceChance is the probability that true is passed to
                        // GetTargetAnswerObject.
                        var selectIncorrect = Random.Range(0f, 1f) < performanceChance;
                        var targetObject = trialBehaviour.GetTargetAnswerObject(selectIncorrect);

                        if (targetObject != null)
                        {
                            var targetGo = targetObject.gameObject;
                            var eventDispatcher = targetGo.GetComponentInChildrenRecursive<EventDispatcher>();
                            if (eventDispatcher == null)
                            {
                                Debug.LogError("Wisp/Robot didn't find a way to click an item!");
                            }
                            // Execution continues after the error log; a null dispatcher skips the
                            // click.
                            if (eventDispatcher != null && eventDispatcher.enabled && targetGo.activeSelf)
                            {
                                // Choosing a non-target object submits the trial through the
                                // flower instead of clicking the object.
                                if (!targetObject.GetComponent<ItemHolder>().item.isTarget)
                                    flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
                                else
                                    eventDispatcher.NotifyMouseClicked();
                            }
                        }
                        else
                        {
                            // With no object left to pick, the robot submits.
                            flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
                        }
                    }
                }
                // The wait applies even when trialBehaviour is null, so the loop polls until a
                // trial exists.
                yield return new WaitForSeconds(Random.Range(0f, 0.5f));
            }
        }
    }
}
