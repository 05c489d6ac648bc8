/*
 * Fills in the new-player creation form with a timestamped robot name and clicks its create button
 * once the robot is enabled. If no form is assigned, Awake finds it on the object tagged
 * GameController. For a research form, Awake also finds the extra input field. OnEnable then
 * starts RunRobot, which relies on the form found in Awake.
 */
using QuateVia.playerselector;
using QuateVia.ui.menus;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.playercreation {
	public class NewPlayerFormRobot : Robot {
		[SerializeField]
		private BasePlayerCreationForm module;
		[SerializeField]
		private InputField additionalDataField;

		public override void Awake() {
			base.Awake();

			if (module == null) {
				GameObject go = GameObject.FindGameObjectWithTag("GameController");
				if (go != null) {
					module = go.GetComponent<BasePlayerCreationForm>();

					//NewPlayerFormResearch needs more data to create a player, so it needs another robot to fill it up:
					if (additionalDataField == null && module is NewPlayerFormResearch) {
						GameObject additionalInfoObject = ((NewPlayerFormResearch)module).additionalInfoObject;
						if (additionalInfoObject != null) {
							additionalDataField = additionalInfoObject.GetComponentInChildren<InputField>();
						}
					}
				}
			}
		}

		private void OnEnable() {
			StartCoroutine(RunRobot());
		}

		private static string GetRobotName() {
			DateTime now = DateTime.Now;
			// Builds a yyyyMMdd_HHmmss stamp with zero padding, so the names sort in creation
			// order.
			string robotName = "robot_"
				+ now.Year.ToString("D4")
				+ now.Month.ToString("D2")
				+ now.Day.ToString("D2")
				+ '_'
				+ now.Hour.ToString("D2")
				+ now.Minute.ToString("D2")
				+ now.Second.ToString("D2")
			;
			return robotName;
		}

		private IEnumerator RunRobot() {
			string robotName = GetRobotName();
			module.playerNameField.text = robotName;
			PlayerSelectorRobot.selectPlayerName = robotName;
			module.excludeFromAnalysisToggle.isOn = true;
			if (additionalDataField != null) {
				additionalDataField.text = "robot";
			}

			// Waits about one second for the create button to become interactable. After that it
			// starts a fresh RunRobot, which refills the fields with a new name and waits again.
			float timeoutTime = Time.time + 1;
			while (!module.createButton.interactable) {
				if ( Time.time > timeoutTime ) {
					StartCoroutine(RunRobot());
					yield break;
				}
				yield return null;
			}

			// The click is sent through the EventSystem as a pointer click event, not by invoking
			// the button directly.
			PointerEventData pointer = new PointerEventData(EventSystem.current);
			ExecuteEvents.Execute(module.createButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);

		}
	}
}
