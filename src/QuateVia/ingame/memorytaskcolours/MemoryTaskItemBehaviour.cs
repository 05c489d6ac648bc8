/*
 * Handles item clicks in the colour memory task: each click is logged in SelectionOrder before the
 * base handling, then the shared order counter advances and the trial info refreshes. Correct
 * items fade out, wrong ones are disabled, and the trial ends once no active in-game objects
 * remain.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
	public class MemoryTaskItemBehaviour : BaseItemBehaviour
	{
            public System.Collections.Generic.List<string> SelectionOrder { get; set; }

		protected override void Awake()
		{
			base.Awake();
                    SelectionOrder = new System.Collections.Generic.List<string>(6);
		}

		protected internal override void CorrectItemClicked(GameObject gameItem)
		{
			base.CorrectItemClicked(gameItem);
            		baseModule.FadeAndResetTrialItem(gameItem, false);
            	}

            	internal override void ItemClicked(BaseEvent e)
            	{
                    var tobj = e.sender.GetComponent<BaseTrialObject>();
                    // Logged before base.ItemClicked, so the order holds every clicked item,
                    // correct or not.
                    SelectionOrder.Add(tobj.Item.loggingName);

                    base.ItemClicked(e);

                    TrialItemWithOrder.globalOrder++;
            		baseModule.UpdateTrialInfo();

            		// The wisp is restarted only while a target item is still available.
            		if (baseModule.WispInstance != null)
            		{
            			var target = baseModule.trialBehaviour.GetTargetAnswerObject(true);
            			if (target != null && target.Item.isTarget)
            			{
            				baseModule.WispInstance.TrialStarted();
            			}
            		}
            	}
            
            	protected override void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
            	{
                    // Only the selected object is reported; correctness is not passed on.
                    itemEvents.InvokeItemSelectedEvent(trialObject);
            	}
            
            	public override bool HasMoreCorrectAnswers()
            	{
            		// True while any active in-game object remains.
            		return (baseModule.GetActiveIngameObjectsCount()) > 0;
            	}
            		protected override void HandleWrongAnswer(GameObject clickedObject)
            		{
            			var obj = clickedObject.GetComponent<BaseTrialObject>();
            			if (obj != null)
            			{
            				DisableTrialItem(obj);
            			}
            			if (!HasMoreCorrectAnswers())
            			{
            				baseModule.trialBehaviour.EndTrial();
            			}
            		}
            	}
            }
