/*
 * Automated player for the tracing game. While the test robot flag stays on, a coroutine finds the
 * target letter and simulates clicks at the screen positions of that letter's trace points. On
 * each pass it either clicks the first untraced point of the target, clicks the other letter about
 * once in forty passes, or waits if neither letter has an item yet. Every pass then pauses a
 * random time under half a second.
 */
using QuateVia.ingame.sectionpicking;
using QuateVia.sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.lettertracing
{
    public class LetterTracingRobot : TestRobot
    {
        LetterTracingGame tracingGame;

        protected override void Start()
        {
            base.Start();
            // This is null when the module is not a LetterTracingGame, and the loop then only
            // keeps waiting.
            tracingGame = Module as LetterTracingGame;
        }

        protected override IEnumerator TryToFindTargetAnswer()
        {
            var mainCam = Camera.main;

            while (Ekapeli.EkapeliInstance.testRobotActive)
            {
                if (trialBehaviour != null && tracingGame != null && tracingGame.LeftTraceObj != null && tracingGame.RightTraceObj != null) // may not be initialized yet
                {
                    // non-iterated
                    TraceableObject targetLetter = null;
                    // The side with an item decides the target: if that item is a target, that
                    // side is the target letter, otherwise the other side is. With neither item
                    // set, targetLetter stays null.
                    if (tracingGame.LeftTraceObj.Item != null)
                    {
                        targetLetter = tracingGame.LeftTraceObj.Item.isTarget ? tracingGame.LeftTraceObj : tracingGame.RightTraceObj;
                    }
                    else if (tracingGame.RightTraceObj.Item != null)
                    {
                        targetLetter = tracingGame.RightTraceObj.Item.isTarget ? tracingGame.RightTraceObj : tracingGame.LeftTraceObj;
                    }

                    if (targetLetter == null)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    else if (Random.value < 0.025f)
                    {
                        // claim wrong
                        var wrong = targetLetter == tracingGame.LeftTraceObj ? tracingGame.RightTraceObj : tracingGame.LeftTraceObj;
                        // Random.value < 0.025 makes roughly one pass in forty click the
                        // non-target letter on purpose.
                        var screenPos = mainCam.WorldToScreenPoint(wrong.transform.position);
                        TextClickingRobot.ClickUIObjectAtPosition(wrong.gameObject, screenPos);
                    }
                    else
                    {
                        var points = targetLetter.Points;
                        // Points are scanned in list order and one click is sent per pass, so
                        // tracing advances one point per loop.
                        foreach (var p in points)
                        {
                            if (p.Traced)
                                continue;
                            var screenPos = mainCam.WorldToScreenPoint(p.transform.position);
                            TextClickingRobot.ClickUIObjectAtPosition(targetLetter.gameObject, screenPos);
                            // click the first untraced point in one attempt
                            break;
                        }
                    }
                }
                // This runs on every pass, so a pass with no target waits 0.1 s plus this random
                // delay.
                yield return new WaitForSeconds(Random.Range(0, 0.5f));
            }
        }
    }
}
