/*
 * Runs a word-segmentation trial: a sentence is shown with its spaces squeezed shut by negative
 * word spacing, and the player drops pins into the gaps where words meet. GenerateTrial lays out
 * the text and creates one pin per space that needs marking. While a pin is dragged,
 * HandlePinPosition maps its world position to a gap index, and AddUsedPin/RemoveUsedPin keep the
 * list of placed pins. ApplyPins rebuilds the sentence from those pins and compares it with the
 * text, sending wrong pins back. After a correct answer, HideTrialItemsAfterDelay holds the trial
 * end open until ContinueFinishingTrial clears levelAnimPlaying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;

using Prime31;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace QuateVia.ingame.segmentation
{
	public class SegmentationTask : BaseTrialGame, ITextClickingModule
	{
		[Header("SegmentationTask")]
		public TextMeshProUGUI trialText;

		/// <summary>
		/// Keys for per-module settings; showSpaceAnimation picks between animating the spaces open
		/// and showing smoke puffs when the trial finishes.
		/// </summary>
		public enum ModuleParams
		{
			[Template(typeof(bool))] showSpaceAnimation
		}

		/// <summary>
		/// Only the pins currently placed on the text, not every pin created in the container;
		/// ApplyPins, the robot helpers and IndexReserved all read this list.
		/// </summary>
		private List<Pin> pins;

		public WordClickListener wordClickListener;
		public Button applyButton;
		public ParticleSystem highlightParticles;
		public ParticleSystem smokeParticles;

		public Transform pinContainer;
		public Transform usedPinsContainer;

		public Pin pinPrefab;

		public Canvas levelCanvas;
		[SerializeField] private Button continueFinishingButton;
		private Camera guiCam;
		private WispTarget wispTarget;

		private bool showSpaceAnimation = true;

		/// <summary>
		/// The trimmed text as displayed; pin indices are TMP character indices and are used
		/// directly as indices into this string, so it must match the text mesh character for
		/// character.
		/// </summary>
		private string originalStr;

		public override GameLevel GetLevelForTesting()
		{
			// Test sentences cover a single space, an explicit line break and a sentence long
			// enough to wrap, which exercises the line-end handling in CountPinsNeeded and
			// GetFormedSentence.
			GameLevel level = new GameLevel("SegmentationTask");
			level.contentRawData.Add("Das Gespenst hat Angst vor Spinnen.");
			level.contentRawData.Add("One space!");
			level.contentRawData.Add("Mark the spaces with the pins!");
			level.contentRawData.Add("Just a sentence\non two lines.");
			level.contentRawData.Add("This is a quite long sentence which should result in several lines of text.");
			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Awake()
		{
			base.Awake();

			guiCam = Game.GetGUICamera();

			pins = new List<Pin>();

			// Subscribed here so a canceled trial can return placed pins before the next trial
			// starts.
			trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
		}

		protected override void Start()
		{
			base.Start();

			// The current field value (true) is the fallback when the level sets no parameter.
			showSpaceAnimation = GetModuleParam(ModuleParams.showSpaceAnimation, showSpaceAnimation);
		}

		private void OnTrialEnding()
		{
			// Only a cancel returns pins to the container; on a correct answer ApplyPins has
			// already destroyed them.
			if (trialResult == TrialResult.Canceled)
			{
				wordClickListener.enabled = false;

				for (int i = pins.Count - 1; i >= 0; i--)
				{
					Pin pin = pins[i];
					pins.RemoveAt(i);
					pin.BackToContainer();
				}
			}
		}

		protected override void Update()
		{
			base.Update();

			if (!Game.Paused)
			{
				// Applying needs at least one placed pin; the state is left unchanged while
				// paused.
				applyButton.interactable = pins.Count > 0;
			}
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			levelCanvas.gameObject.SetActive(true);

			// destroy possible leftover pins
			for (int i = pins.Count - 1; i >= 0; i--)
			{
				// Pins left in the placed list from an earlier trial are destroyed rather than
				// returned, since CreatePins rebuilds the container anyway.
				Destroy(pins[i].gameObject);
			}
			pins.Clear();

			List<TrialItem> trialItems = activeTrial.Items;
			string str = trialItems[0].RichText;

			// the wordSpacing needs to be scaled according to text size
			TMP_TextInfo tmpTextInfo = trialText.GetTextInfo(" ");
			TMP_CharacterInfo charInfo = tmpTextInfo.characterInfo[0];
			Vector3 leftBottom = trialText.rectTransform.TransformPoint(charInfo.topLeft);
			Vector3 rightBottom = trialText.rectTransform.TransformPoint(charInfo.topRight);
			// Dividing by the measured world width of a space makes the squeeze scale with text
			// size; for example, a width of 0.5 gives a spacing of -3.5, and a width of 0.25 gives
			// -7.
			trialText.wordSpacing = -1.75f / (rightBottom.x - leftBottom.x);

			// Level data may hold a literal backslash-n, which becomes a real line break; Trim
			// keeps leading or trailing blanks from shifting indices against originalStr.
			originalStr = str.Replace("\\n", "\n").Trim();
			trialText.text = originalStr;
			// The text info must be rebuilt now, because CountPinsNeeded and later index lookups
			// read the line and character data of this text.
			trialText.ForceMeshUpdate();

			int pinsNeeded = CountPinsNeeded(trialText);
			CreatePins(pinsNeeded);

			wordClickListener.enabled = true;
			applyButton.gameObject.SetActive(true);

			return trialItems;
		}

		private void CreatePins(int pinsNeeded)
		{
			for (int i = pinContainer.childCount - 1; i >= 0; i--)
			{
				// DestroyImmediate is used because a deferred Destroy would leave the old children
				// counted by childCount in the loops below.
				DestroyImmediate(pinContainer.GetChild(i).gameObject);
			}

			GridLayoutGroup layoutGroup = pinContainer.GetComponent<GridLayoutGroup>();
			ContentSizeFitter contentSizeFitter = pinContainer.GetComponent<ContentSizeFitter>();
			contentSizeFitter.enabled = true;
			layoutGroup.enabled = true;
			// Twelve or more pins are laid out under a constraint of 2 instead of 1.
			layoutGroup.constraintCount = pinsNeeded >= 12 ? 2 : 1;

			for (int i = 0; i < pinsNeeded; i++)
			{
				Pin pin = Instantiate(pinPrefab);
				pin.transform.SetParent(pinContainer, false);
				pin.segmentationModule = this;
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(pinContainer as RectTransform);
			// The layout is built once and then switched off, so dragging a pin out does not
			// reflow the remaining pins.
			layoutGroup.enabled = false;
			contentSizeFitter.enabled = false;

			for (int i = 0; i < pinContainer.childCount; i++)
			{
				Pin pin = pinContainer.GetChild(i).GetComponent<Pin>();
				// The laid-out position is stored as the point a pin returns to.
				pin.containerPosition = pin.transform.position;
			}
		}

		public void ApplyPins()
		{
			// The list is sorted before GetFormedSentence walks it from last to first.
			pins.Sort();

			string formedSentence = GetFormedSentence();
			// The comparison is done with line breaks turned into spaces, which matches how
			// GetFormedSentence flattens its result.
			bool correct = formedSentence.Equals(originalStr.Replace('\n', ' '));
			
			for (int i = pins.Count - 1; i >= 0; i--)
			{
				Pin pin = pins[i];
				// A pin counts as correct only if the character at its index in originalStr is a
				// space. Any other pin forces the answer to be wrong, gets a red highlight and
				// goes back. Correctly placed pins stay on the text for the next attempt.
				if (originalStr[pin.pinIndex] != ' ')
				{
					correct = false;
					Highlight(pin.transform.position, false);
					pins.RemoveAt(i);
					pin.BackToContainer();
				}
			}

			if (correct)
			{
				// highlight correct spaces and destroy remaining pins
				Prime31.GoKitLite.GoKitLite.instance.stopAllTweens(false);
				for (int i = pins.Count - 1; i >= 0; i--)
				{
					Pin pin = pins[i];
					Highlight(pin.transform.position, true);
					Destroy(pin.gameObject);
				}
				pins.Clear();

				UpdateTrialResult(true);
				((SentenceItemBehaviour)itemBehaviour).SentenceFormed(formedSentence, true);
				wordClickListener.enabled = false;
				trialBehaviour.EndTrial();
			}
			else
			{
				UpdateTrialResult(false);
				((SentenceItemBehaviour)itemBehaviour).SentenceFormed(formedSentence, false);
			}
		}

		/// <summary>
		/// Sums TMP's space count for each line, minus one for every line except the last. For
		/// example, a 13-space sentence wrapped over three lines needs 11 pins. The spaces skipped
		/// here are the ones GetFormedSentence turns back into line breaks.
		/// </summary>
		private static int CountPinsNeeded(TMP_Text text)
		{
			int pinsNeeded = 0;
			TMP_TextInfo info = text.textInfo;

			for (int i = 0; i < info.lineCount; i++)
			{
				TMP_LineInfo lineInfo = info.lineInfo[i];
				int spaceCount = lineInfo.spaceCount;
				if (i < info.lineCount - 1)
				{
					// last space at the end of a line means an explicit line break, no pin for it.
					spaceCount--;
				}

				pinsNeeded += spaceCount;
			}

			return pinsNeeded;
		}

		public void AddUsedPin(Pin pin)
		{
			// A pin picked up and placed again is not added twice.
			if (!pins.Contains(pin))
			{
				pins.Add(pin);
			}
		}

		public void RemoveUsedPin(Pin pin)
		{
			pins.Remove(pin);
		}

		/// <summary>
		/// Builds the sentence the pins describe. Every space becomes '|' and a '|' ending a
		/// non-final line becomes '\n', so wrap points need no pin. For "One space!" this gives
		/// "One|space!", and a pin at index 3 turns the bar back into a space. A pin at index 0
		/// instead inserts a space after 'O', giving "O ne" plus "space!", which fails the
		/// comparison.
		/// </summary>
		private string GetFormedSentence()
		{
			StringBuilder sb = new StringBuilder();
			TMP_TextInfo info = trialText.textInfo;

			sb.Append(trialText.text);
			sb.Replace(" ", "|");

			if (info.lineCount > 1)
			{
				// restore actual line break spaces
				for (int i = 0; i < info.lineCount - 1; i++)
				{
					int lastCharIndex = info.lineInfo[i].lastCharacterIndex;
					char lastCharOfLine = sb[lastCharIndex];
					if (lastCharOfLine == '|')
					{
						sb[lastCharIndex] = '\n';
					}
				}
			}

			for (int i = pins.Count - 1; i >= 0; i--)
			{
				Pin pin = pins[i];
				// Where a pin sits on a collapsed space, that space is restored; anywhere else, a
				// space is inserted after the character the pin follows. Walking from the end
				// means an insert only shifts text after the pins already handled, as long as the
				// list is ordered by index.
				if (sb[pin.pinIndex] == '|')
				{
					sb[pin.pinIndex] = ' ';
				}
				else
				{
					sb.Insert(pin.pinIndex + 1, ' ');
				}
			}

			// remove all '|'
			sb.Replace("|", string.Empty);

			// unify line break spaces
			sb.Replace('\n', ' ');

			if (Game.IsDebugBuild)
			{
				Debug.Log("Segmented text: '" + sb + "'");
			}

			// Trim drops the space left by a final-line '\n' or by a pin inserting after the last
			// character.
			return sb.ToString().Trim();
		}

		internal void ShowSmokePuffs()
		{
			if (showSpaceAnimation)
			{
				// The text is reset to originalStr before the coroutine widens the spacing back to
				// normal.
				trialText.text = originalStr;
				StartCoroutine(ShowSpacesAnimRoutine());
			}
			else
			{
				trialText.wordSpacing = 0;
				trialText.ForceMeshUpdate();
				TMP_TextInfo info = trialText.textInfo;
				for (int lineIndex = 0; lineIndex < info.lineCount; lineIndex++)
				{
					TMP_LineInfo lineInfo = info.lineInfo[lineIndex];
					float ascender = lineInfo.ascender;
					float descender = lineInfo.descender;

					Vector3 lineLeft = trialText.transform.TransformPoint(new Vector3(info.characterInfo[lineInfo.firstCharacterIndex].bottomLeft.x, descender, 0));
					Vector3 topRight = trialText.transform.TransformPoint(new Vector3(info.characterInfo[lineInfo.lastCharacterIndex].topRight.x, ascender, 0));

					// middle-height of a line
					float middleHeight = (lineLeft.y + topRight.y) * 0.5f;

					for (int charInLine = lineInfo.firstCharacterIndex; charInLine <= lineInfo.lastCharacterIndex; charInLine++)
					{
						TMP_CharacterInfo charInfo = info.characterInfo[charInLine];
						Vector3 bl = trialText.transform.TransformPoint(charInfo.bottomLeft);
						Vector3 br = trialText.transform.TransformPoint(charInfo.bottomRight);
						Vector3 position = (bl + br) * 0.5f;
						position.y = middleHeight;

						// A puff is emitted at every character of the line, including spaces.
						SmokePuff(position);
					}
				}
			}
		}

		private IEnumerator ShowSpacesAnimRoutine()
		{
			// After a half-second pause, the spacing is eased from its squeezed value to 0 over
			// 0.75 s. The continue button is unlocked only when the animation ends.
			yield return new WaitForSeconds(0.5f);

			float noWordSpacing = trialText.wordSpacing;
			float t = 0;
			while (t < 0.75f)
			{
				trialText.wordSpacing = Mathf.SmoothStep(noWordSpacing, 0, t / 0.75f);
				t += Time.deltaTime;
				yield return null;
			}
			trialText.wordSpacing = 0;
			continueFinishingButton.interactable = true;
		}

		private void Highlight(Vector3 position, bool correct)
		{
			var emitParams = new ParticleSystem.EmitParams();
			emitParams.position = position;
			// A green or red particle is emitted first, then a white one at a third of the start
			// size at the same position.
			emitParams.startColor = correct ? new Color32(0, 0xff, 0, 0xff) : new Color32(0xff, 0, 0, 0xff);
			highlightParticles.Emit(emitParams, 1);

			emitParams.startColor = new Color32(0xff, 0xff, 0xff, 0xff);
			emitParams.startSize = highlightParticles.main.startSize.constant * 0.33f;
			highlightParticles.Emit(emitParams, 1);
		}

		private void SmokePuff(Vector3 position)
		{
			var emitParams = new ParticleSystem.EmitParams();
			emitParams.position = position;
			smokeParticles.Emit(emitParams, 1);
		}

		/// <summary>
		/// Finds the first line whose extents hold the pointer, then scans that line's characters
		/// left to right. Letters and digits are considered, plus '.' or ',' unless among the
		/// line's last two characters. A character whose center is left of the pointer records its
		/// bottom-right corner if the next character is a letter, digit or whitespace. The first
		/// character right of the pointer ends the scan. It is accepted only if it is not the
		/// line's first or the text's last character and its predecessor is allowed. The pin goes
		/// to the gap before it, with index charIndex - 1.
		/// </summary>
		public bool HandlePinPosition(Vector3 worldPosition, int currentIndex, out int newPinIndex, out Vector3 pinPosition)
		{
			if (trialText.textInfo.characterCount > 0)
			{
				for (int lineIndex = 0; lineIndex < trialText.textInfo.lineCount; lineIndex++)
				{
					var lineInfo = trialText.textInfo.lineInfo[lineIndex];
					Vector3 lineMin = trialText.transform.TransformPoint(lineInfo.lineExtents.min);
					Vector3 lineMax = trialText.transform.TransformPoint(lineInfo.lineExtents.max);

					if (worldPosition.x < lineMin.x || worldPosition.x > lineMax.x || worldPosition.y < lineMin.y || worldPosition.y > lineMax.y)
					{
						continue;
					}

					Vector3 pinPos1 = Vector3.zero;
					Vector3 pinPos2 = Vector3.zero;
					int charIndex = -1;
					for (int charInLine = lineInfo.firstCharacterIndex; charInLine <= lineInfo.lastCharacterIndex; charInLine++)
					{
						TMP_CharacterInfo charInfo = trialText.textInfo.characterInfo[charInLine];

						if (!(char.IsLetterOrDigit(charInfo.character)
							|| ((charInfo.character == '.' || charInfo.character == ',') && charInLine < lineInfo.lastCharacterIndex - 1))) // exclude punctuation at end of sentence by 2
						{
							continue;
						}

						Vector3 bl = trialText.transform.TransformPoint(charInfo.vertex_BL.position);
						Vector3 br = trialText.transform.TransformPoint(charInfo.vertex_BR.position);
						Vector3 charCenter = (bl + br) * 0.5f;

						if (worldPosition.x >= charCenter.x)
						{
							if (charInLine < lineInfo.lastCharacterIndex)
							{
								// we are hovering the right half of the character
								// check the character to the right if it is ok to place the pin
								TMP_CharacterInfo nextInfo = trialText.textInfo.characterInfo[charInLine + 1];
								if (char.IsLetterOrDigit(nextInfo.character) || char.IsWhiteSpace(nextInfo.character))
								{
									// we can place the pin on the right border of the letter.
									pinPos1 = br;
								}
							}
						}
						else if (worldPosition.x <= charCenter.x)
						{
							if (char.IsLetterOrDigit(charInfo.character) || char.IsWhiteSpace(charInfo.character))
							{
								if (charInLine > lineInfo.firstCharacterIndex && charInLine < trialText.textInfo.characterCount - 1)
								{
									// we are hovering the left half of the character
									// check the character to the left if it is ok to place the pin
									TMP_CharacterInfo prevInfo = trialText.textInfo.characterInfo[charInLine - 1];
									if (char.IsLetterOrDigit(prevInfo.character) || prevInfo.character == ' ' || prevInfo.character == '.' || prevInfo.character == ',')
									{
										// we can place the pin on the left border of the letter.
										pinPos2 = bl;
										charIndex = charInLine;
									}
								}
							}
							break;
						}
					}

					// The gap is rejected if another pin already holds that index, in which case
					// the next line is tried; the pin is drawn midway between the two borders at
					// the line's mid-height.
					if (charIndex >= 0 && !IndexReserved(currentIndex, charIndex - 1))
					{
						pinPosition = (pinPos1 + pinPos2) * 0.5f;

						// use the middle-height of the line
						pinPosition.y = (lineMin.y + lineMax.y) * 0.5f;

						newPinIndex = charIndex - 1;
						return true;
					}
				}
			}

			newPinIndex = -1;
			pinPosition = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Returns true only when a pin other than the one being moved already sits at newPinIndex;
		/// a pin re-hovering its own index is not blocked.
		/// </summary>
		private bool IndexReserved(int currentPinIndex, int newPinIndex)
		{

			for (int i = 0; i < pins.Count; i++)
			{
				int pinIndex = pins[i].pinIndex;
				if (pinIndex == newPinIndex)
				{
					// can exist on the same index as itself
					return pinIndex != currentPinIndex;
				}
			}

			return false;
		}

		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
		{
			applyButton.gameObject.SetActive(false);
			continueFinishingButton.gameObject.SetActive(true);
			// Without the space animation nothing will unlock the button later, so it is enabled
			// at once.
			continueFinishingButton.interactable = !showSpaceAnimation;

			levelAnimPlaying = true;
			// the trial end is handled manually
			while (levelAnimPlaying)
			{
				yield return null;
			}
		}

		public void ContinueFinishingTrial()
		{
			continueFinishingButton.gameObject.SetActive(false);
			levelAnimPlaying = false;
			levelCanvas.gameObject.SetActive(false);
		}

		/// <summary>
		/// Chooses the next automatic click. The first priority is any placed pin not on a space,
		/// returned as that pin. Otherwise it is the first unpinned space that does not end its
		/// line, returned as the text object, with the click at the midpoint between the
		/// neighboring characters. Returns false when clicking is disabled or nothing is left to
		/// do.
		/// </summary>
		public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos)
		{
			if (wordClickListener.enabled)
			{
				for (int i = 0; i < pins.Count; i++)
				{
					Pin pin = pins[i];
					if (originalStr[pin.pinIndex] != ' ')
					{
						clickable = pin.gameObject;
						clickPos = guiCam.WorldToScreenPoint(pin.transform.position);
						return true;
					}
				}

				TMP_TextInfo info = trialText.textInfo;
				for (int lineIndex = 0; lineIndex < info.lineCount; lineIndex++)
				{
					TMP_LineInfo lineInfo = info.lineInfo[lineIndex];
					for (int charInLine = lineInfo.firstCharacterIndex; charInLine <= lineInfo.lastCharacterIndex; charInLine++)
					{
						// A space ending a line is a wrap point and needs no pin, matching
						// CountPinsNeeded.
						if (originalStr[charInLine] != ' ' || charInLine == lineInfo.lastCharacterIndex)
						{
							continue;
						}

						bool pinHere = false;
						for (int i = 0; i < pins.Count; i++)
						{
							Pin pin = pins[i];
							if (pin.pinIndex == charInLine)
							{
								// there is a pin here already
								pinHere = true;
								break;
							}
						}

						if (pinHere)
						{
							continue;
						}

						int prevSpaceCharIndex = charInLine - 1;
						int nextSpaceCharIndex = charInLine + 1;

						TMP_CharacterInfo prevSpaceCharInfo = trialText.textInfo.characterInfo[prevSpaceCharIndex];
						TMP_CharacterInfo nextSpaceCharInfo = trialText.textInfo.characterInfo[nextSpaceCharIndex];

						Vector3 prevCharPos = trialText.transform.TransformPoint(prevSpaceCharInfo.vertex_BR.position);
						Vector3 nextCharPos = trialText.transform.TransformPoint(nextSpaceCharInfo.vertex_TL.position);

						Debug.DrawLine(prevCharPos, nextCharPos, Color.red);
						Vector3 middlePoint = (prevCharPos + nextCharPos) * 0.5f;
						
						Vector3 middlePointSS = guiCam.WorldToScreenPoint(middlePoint);
						clickable = trialText.gameObject;
						clickPos = middlePointSS;
						return true;
					}
				}
			}

			clickPos = Vector3.zero;
			clickable = null;
			return false;
		}

		/// <summary>
		/// The target object is created once and reused. It follows the robot click position while
		/// clicks remain, and otherwise points at the apply button.
		/// </summary>
		public WispTarget GetWispTarget()
		{
			Debug.Log("GetWispTarget");
			if (wispTarget == null)
			{
				GameObject obj = new GameObject("WispTarget");
				wispTarget = obj.AddComponent<WispTarget>();
			}

			GameObject go;
			Vector3 clickPos;
			if (wordClickListener.enabled && GetRobotClickPosition(out go, out clickPos))
			{
				wispTarget.transform.position = guiCam.ScreenToWorldPoint(clickPos);
				return wispTarget;
			}
			else
			{
				wispTarget.transform.position = applyButton.transform.position;
			}

			return wispTarget;
		}
	}
}
