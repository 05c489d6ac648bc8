using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.adventuremap.serialization;
using QuateVia.game;
using QuateVia.player;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
	public class ConversationSystem : MonoBehaviour
	{
		/// <summary>
		/// Layer names given to the left and right ConversationCamera as their TargetLayer.
		/// </summary>
		public const string LEFT_PORTRAIT_LAYER = "Player";
		public const string RIGHT_PORTRAIT_LAYER = "3D";
		/// <summary>
		/// Square brackets split the text into alternating speaker labels and line texts, e.g.
		/// "[L]Hi[R]Hello" becomes L, Hi, R, Hello.
		/// </summary>
		private static readonly char[] DIALOGUE_SEPARATORS = new char[] {'[', ']'};
		private static readonly char[] TRIGGER_SEPARATORS = new char[] {','};

		/// <summary>
		/// One parsed line: which side talks, its text, and the triggers to fire when it is shown
		/// and when it is left; the two Used flags make each list fire at most once, even when the
		/// player pages back.
		/// </summary>
		public class DialogueLine
		{
			public TalkingSide talkingPortrait;
			public string text;
			public List<string> startTriggers;
			public List<string> endTriggers;
			public bool startTriggerUsed;
			public bool endTriggerUsed;

			public DialogueLine(TalkingSide side, string text, string[] triggers = null)
			{
				talkingPortrait = side;
				this.text = text;
				// Triggers starting with '$' fire when the line is left, the others when it is
				// shown; e.g. "wave, $bye" gives start [wave] and end [bye]. With no triggers both
				// lists stay null, which CallTriggers accepts.
				if (triggers != null && triggers.Length > 0)
				{
					startTriggers = new List<string>();
					endTriggers = new List<string>();
					for (int j = 0; j < triggers.Length; ++j)
					{
						string trg = triggers[j].Trim();
						if (trg.StartsWith("$"))
							endTriggers.Add(trg.Substring(1));
						else
							startTriggers.Add(trg);
					}
				}
			}

			public override string ToString()
			{
				return "[" + talkingPortrait + ": " + text + ", param:'" + startTriggers.ListToString(",") + endTriggers.ListToString(",") + "']";
			}
		}

		/// <summary>
		/// Intro marks a line spoken by the active quest's intro object; DisplayDialogue shows it
		/// as Right.
		/// </summary>
		public enum TalkingSide : int
		{
			Left = 0,
			Right = 1,
			Intro = 2
		}

		[SerializeField]
		private TextWithImages textBox = null;
		[SerializeField]
		private GameObject contents = null;
		/// <summary>
		/// Vertical pivot that puts the panel below its resting place; the open and close tweens
		/// move the pivot between this value and the stored pivot.
		/// </summary>
		private const float bottomPivot = -3;

		[Header("Portraits")]
		[SerializeField]
		private GameObject leftPortrait = null;
		[SerializeField]
		private GameObject rightPortrait = null;
		[SerializeField]
		private GameObject leftPortraitArrow = null;
		[SerializeField]
		private GameObject rightPortraitArrow = null;
		[SerializeField]
		private GameObject leftSpacer = null;
		[SerializeField]
		private GameObject rightSpacer = null;

		private ConversationCamera leftCam = null;
		private ConversationCamera rightCam = null;
		private GameObject leftParticipant = null;
		private GameObject rightParticipant = null;
		/// <summary>
		/// Created once in SetParticipantPortraits, reused by every later conversation and released
		/// in OnDestroy.
		/// </summary>
		private RenderTexture leftPortraitRT = null;
		private RenderTexture rightPortraitRT = null;

		[Header("Navigation")]
		[SerializeField]
		private GameObject previousDialogButton = null;
		[SerializeField]
		private GameObject nextDialogButton = null;
		[SerializeField]
		private GameObject exitButton = null;
		private Vector2 origExitButtonPos;

		[SerializeField]
		private float tweenDuration = 1f;

		private Vector2 contentPivot;
		private int animTweenID;
		private int fadeTweenID;

		private static ConversationSystem _instance;
		public static bool HasInstance { get { return _instance != null; } }
		public static ConversationSystem Instance { get { return _instance; } }

		/// <summary>
		/// One entry per dialogue line, giving the object shown in the right portrait for that
		/// line; a null entry means rightParticipant. Built by ParseDialogue and cleared by
		/// CloseConversation.
		/// </summary>
		List<GameObject> conversationersList = new List<GameObject>();

		private TalkingSide _talkingPortraitSide;
		public TalkingSide TalkingPortraitSide
		{
			get { return _talkingPortraitSide; }
			// Shows the arrow on the talking side and the spacer on the other side; for Intro all
			// four are hidden, though DisplayDialogue turns Intro into Right before setting this.
			set
			{
				_talkingPortraitSide = value;

				leftPortraitArrow.SetActive(value == TalkingSide.Left);
				leftSpacer.SetActive(value == TalkingSide.Right);
				rightPortraitArrow.SetActive(value == TalkingSide.Right);
				rightSpacer.SetActive(value == TalkingSide.Left);
			}
		}

		public delegate void ConversationDelegate(GameObject talkingWith);
		public event ConversationDelegate conversationStartCallback;
		public event DefaultDelegate conversationEndCallback;
		/// <summary>
		/// Per-conversation callback passed to BeginConversation, cleared before it runs.
		/// </summary>
		private event DefaultDelegate currentConversationEndCallback;

		public List<DialogueLine> DialogueLines { get; set; }
		public int DialogueCount { get { return DialogueLines == null ? 0 : DialogueLines.Count; } }

		private int _currentDialogueIndex = -1;
		public int CurrentDialogueIndex {
			get {
				return _currentDialogueIndex;
			}
			set {
				int origIndex = _currentDialogueIndex;
				_currentDialogueIndex = Mathf.Clamp(value, 0, DialogueCount - 1);
				if (origIndex != _currentDialogueIndex)
					DisplayDialogue(_currentDialogueIndex);
			}
		}
		public bool CanGoBack { get { return CurrentDialogueIndex > 0; } }
		public bool CanGoForward { get { return CurrentDialogueIndex < DialogueCount - 1; } }

		/// <summary>
		/// A second instance logs an error and replaces the first as Instance. The component starts
		/// disabled so LateUpdate reads keys only while a conversation is open.
		/// </summary>
		private void Awake()
		{
			if (_instance)
				Debug.LogError("Several ConversationSystem instances!");
			_instance = this;

			contentPivot = contents.GetComponent<RectTransform>().pivot;
			enabled = false;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = false;
			contents.SetActive(false);

			origExitButtonPos = (exitButton.transform as RectTransform).anchoredPosition;
		}

		private void OnDestroy()
		{
			_instance = null;
			StopTweens();

			if (leftPortraitRT != null)
			{
				leftPortraitRT.Release();
				leftPortraitRT = null;
			}
			if (rightPortraitRT != null)
			{
				rightPortraitRT.Release();
				rightPortraitRT = null;
			}
		}

		/// <summary>
		/// Tween ids above zero are taken as running; each is stopped and reset to 0, so a repeated
		/// call does nothing.
		/// </summary>
		private void StopTweens()
		{
			if (GoKitLite.HasInstance)
			{
				if (animTweenID > 0)
				{
					GoKitLite.instance.stopTween(animTweenID, false);
					animTweenID = 0;
				}
				if (fadeTweenID > 0)
				{
					GoKitLite.instance.stopTween(fadeTweenID, false);
					fadeTweenID = 0;
				}
			}
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the right arrow advances only when a later line
		/// exists, while Space or Return advance or, on the last line, close.
		/// </summary>
		private void LateUpdate()
		{
			if (GInput.GetKeyUp(KeyCode.LeftArrow))
			{
				GoBack();
			} 
			else if (CanGoForward && GInput.GetKeyUp(KeyCode.RightArrow)
			|| GInput.GetKeyUp(KeyCode.Space)
			|| GInput.GetKeyUp(KeyCode.Return))
			{
				if (CanGoForward)
					GoForward();
				else
					CloseConversation();
			}
		}

		/// <summary>
		/// Returns false and shows nothing when no lines are parsed. ParseDialogue and usually
		/// SetParticipantPortraits come first, since participants and cameras are read here.
		/// </summary>
		public bool BeginConversation(DefaultDelegate conversationEndCallback = null)
		{
			if (DialogueCount <= 0)
				return false;

			// Null slots left by ParseDialogue are given rightParticipant now that the
			// participants are known.
			if (conversationersList.Contains(null) || conversationersList.Count < 1)
				FillMissingParticipants();

			PrepareDialogue();

			GInput.OnEscapePressedEvent += OnEscPressed;
			_currentDialogueIndex = -1;
			CurrentDialogueIndex = 0;

			enabled = true;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = true;
			contents.SetActive(true);

			StopTweens();

			RectTransform rt = contents.GetComponent<RectTransform>();
			// The panel starts below its resting place and its pivot eases back up while the alpha
			// fades from 0 to 1.
			rt.pivot = new Vector2(contentPivot.x, bottomPivot);
			animTweenID = GoKitLite.instance.propertyTween(new Vector2TweenProperty(rt, "pivot", contentPivot, false), tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut).getId();

			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.interactable = true;
			cg.alpha = 0f;
			fadeTweenID = GoKitLite.instance.propertyTween(new FloatTweenProperty(cg, "alpha", 1f, false), tweenDuration).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

			if (AdventureMap.HasInstance)
			{
				MapCamera mapCamera = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
				// Zooms the map camera to three quarters of its original orbit distance while
				// talking; CloseConversation restores it.
				mapCamera.orbitDistance = mapCamera.OriginalOrbitDistance * 0.75f;
			}

			if (conversationStartCallback != null)
				conversationStartCallback(rightParticipant);
			currentConversationEndCallback = conversationEndCallback;

			return true;
		}

		public void CloseConversation()
		{
			conversationersList.Clear();
			GInput.OnEscapePressedEvent -= OnEscPressed;

			// Only the last line's end triggers are fired here; earlier lines' end triggers run
			// when DisplayDialogue moves past them.
			DialogueLine line = DialogueLines[DialogueLines.Count - 1];
			CallTriggers(ref line.endTriggerUsed, line.endTriggers, line.talkingPortrait);

			enabled = false;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = false;
			StopTweens();
			RectTransform rt = contents.GetComponent<RectTransform>();
			Prime31.GoKitLite.GoKitLite.Tween animTween = GoKitLite.instance.propertyTween(new Vector2TweenProperty(rt, "pivot", new Vector2(contentPivot.x, bottomPivot), false), tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
			animTweenID = animTween.getId();
			// Hiding the contents and stopping the portrait cameras wait until the slide-out
			// finishes, so the portraits stay live during the animation.
			animTween.setCompletionHandler((Transform tr) => {
				contents.SetActive(false);

				if (leftCam != null)
					leftCam.StopRendering();
				if (rightCam != null)
					rightCam.StopRendering();
				leftParticipant = null;
				rightParticipant = null;
			});

			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.interactable = false;
			fadeTweenID = GoKitLite.instance.propertyTween(new FloatTweenProperty(cg, "alpha", 0f, false), tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut).getId();

			if (AdventureMap.HasInstance)
			{
				MapCamera mapCamera = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
				mapCamera.orbitDistance = mapCamera.OriginalOrbitDistance;
			}

			if (conversationEndCallback != null)
				conversationEndCallback();

			if (currentConversationEndCallback != null)
			{
				// The field is cleared before the call, so a callback that starts another
				// conversation with its own end callback keeps that new callback.
				DefaultDelegate del = currentConversationEndCallback;
				currentConversationEndCallback = null;

				del();
			}
		}

		/// <summary>
		/// Escape acts like Space: it advances, or closes on the last line. It returns true in
		/// every case.
		/// </summary>
		private bool OnEscPressed()
		{
			if (CanGoForward)
				GoForward();
			else
				CloseConversation();

			return true;
		}

		/// <summary>
		/// Portrait cameras are searched in the participants' children, inactive ones included; a
		/// null participant leaves that side without a camera, and PrepareDialogue then hides that
		/// portrait.
		/// </summary>
		public void SetParticipantPortraits(GameObject left, GameObject right)
		{
			leftParticipant = left;
			rightParticipant = right;

			leftCam = rightCam = null;
			if (left != null)
				leftCam = left.GetComponentInChildren<ConversationCamera>(true);
			if (right != null)
				rightCam = right.GetComponentInChildren<ConversationCamera>(true);

			// Render textures are 256 pixels square, or 128 on mobile at a quality level below 2;
			// the size is fixed when they are first created.
			int rtSize = 256;
			if (Application.isMobilePlatform && QualitySettings.GetQualityLevel() < 2)
				rtSize /= 2;

			if (leftPortraitRT == null)
			{
				leftPortraitRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.Default);
				leftPortraitRT.Create();
				leftPortrait.GetComponentInChildren<RawImage>().texture = leftPortraitRT;
			}
			if (rightPortraitRT == null)
			{
				rightPortraitRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.Default);
				rightPortraitRT.Create();
				rightPortrait.GetComponentInChildren<RawImage>().texture = rightPortraitRT;
			}

			if (leftCam != null)
			{
				leftCam.RT = leftPortraitRT;
				leftPortrait.GetComponentInChildren<RawImage>().material = leftCam.portraitMaterial;
				leftCam.SetupRenderering(left);
				leftCam.TargetLayer = LayerMask.NameToLayer(LEFT_PORTRAIT_LAYER);
			}
			if (rightCam != null)
			{
				rightCam.RT = rightPortraitRT;
				rightPortrait.GetComponentInChildren<RawImage>().material = rightCam.portraitMaterial;
				rightCam.SetupRenderering(right);
				rightCam.TargetLayer = LayerMask.NameToLayer(RIGHT_PORTRAIT_LAYER);
			}
		}

		/// <summary>
		/// False when the syntax is invalid; the dialogue is then left empty.
		/// </summary>
		public bool ParseDialogue(string dialogue)
		{
			// With a '+++' split, the part after it is used when the level chooser can read
			// sentences and the part before it otherwise; a chooser without support logs a warning
			// and gets the first part. The chosen part is parsed again by recursion.
			int levels = dialogue.IndexOf("+++");
			if (levels > 0)
			{
				bool sentences = false;
				try
				{
					sentences = GameSettings.levelSelection.levelChooser.CanRead(ContentType.Sentences);
				}
				catch(NotImplementedException)
				{
					Debug.LogWarning("Conversation includes reading level split, but game does not implement it.");
				}

				if (sentences)
					return ParseDialogue(dialogue.Substring(levels + 3));
				else
					return ParseDialogue(dialogue.Substring(0, levels));
			}

			dialogue = dialogue.Trim();

			if (DialogueLines == null)
				DialogueLines = new List<DialogueLine>();
			else
				DialogueLines.Clear();
			textBox.ClearLayout();

			// Text with no brackets at all becomes one left-side line.
			if (dialogue.IndexOf('[') < 0 && dialogue.IndexOf(']') < 0)
				dialogue = "[L]" + dialogue;

			string[] lines = dialogue.Split(DIALOGUE_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			// An odd count means a label without text, e.g. "[L]Hi[R]" gives L, Hi, R.
			// DialogueLines is already cleared at this point.
			if (lines == null || lines.Length <= 0 || lines.Length % 2 == 1)
			{
				Debug.LogError("Invaliding dialogue syntax:\n" + dialogue);
				return false;
			}

			for (int i = 0; i < lines.Length; i += 2)
			{
				string speakerlabel = lines[i].Trim();
				string[] triggers = null;
				{
					// colon to separate optional parameter to speaker side
					int colonIndex = speakerlabel.IndexOf(':');
					// E.g. "R:wave,$bye" gives speaker R and the triggers wave and $bye; a colon
					// at position 0 stays in the label.
					if (colonIndex > 0)
					{
						triggers = speakerlabel.Substring(colonIndex + 1).Split(TRIGGER_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
						speakerlabel = speakerlabel.Substring(0, colonIndex);
					}
				}
				// Upper-casing makes the markers case-insensitive, so "l" and "L" both match.
				string sideMarker = speakerlabel.ToUpperInvariant();
				string text = lines[i + 1].Trim();

				TalkingSide talkingSide = TalkingSide.Left;
				switch (sideMarker)
				{
					case "L":
					case "P": // player
						talkingSide = TalkingSide.Left;
						// One list entry is added per line while the list is shorter than the
						// lines. Null entries are later resolved to the right participant by
						// FillMissingParticipants.
						if (conversationersList.Count <= DialogueLines.Count)
							conversationersList.Add(null);
						break;
					case "R":
					case "C": // computer
						talkingSide = TalkingSide.Right;
						if (conversationersList.Count <= DialogueLines.Count)
							conversationersList.Add(null);
						break;
					// The intro object is looked up from the active quest at parse time, so
					// AdventureMap and an active quest must exist when parsing.
					case "@INTRO":
						talkingSide = TalkingSide.Intro;
						if (conversationersList.Count <= DialogueLines.Count)
							conversationersList.Add(AdventureMap.Instance.FindMapObjectByID(AdventureState.Instance.QuestState.ActiveQuest.introObjectID).gameObject);
						break;
					// Unknown markers fall back to Left and add no entry to conversationersList.
					default:
						Debug.LogWarning("Unknown side marker: '" + sideMarker + "'! Should be L or P for left side, R or C or @ for right side.");
						break;
				}

				DialogueLines.Add(new DialogueLine(talkingSide, text, triggers));
			}

			// Hyphenation applies only when the setting is on, the locale is Finnish, and syllable
			// marks are on or there is no player progress to ask.
			bool hyphenateInput = GameSettings.adventureMapSettings.HyphenateConversationTexts
				&& LaunchConfig.Instance.Locale == LanguageCode.SHORT_CODE_FI
				&& (PlayerHandler.CurrentPlayer == null || PlayerHandler.CurrentPlayer.progress == null || PlayerHandler.CurrentPlayer.progress.SyllableMarksOn());

			if (hyphenateInput)
			{
				for (int i = 0; i < DialogueLines.Count; ++i)
				{
					DialogueLine line = DialogueLines[i];
					line.text = Hyphenate.AddHyphensIgnoreTags(line.text, "·");
					// re-space hyphens (add space before and after if the tag is large enough!)
					line.text = PictureLocationGameAdaptation.HandleTextSpacingForHyphenation(line.text, false);
					DialogueLines[i] = line;
				}
				// Wider word spacing is set when hyphen marks are added, and reset to 1 otherwise.
				textBox.wordSpacingMul = 1.75f;
			}
			else
			{
				textBox.wordSpacingMul = 1f;
			}
			return true;
		}

		/// <summary>
		/// Each portrait is shown only if its side has a camera; without a right portrait the exit
		/// button moves 30 units left of its stored position.
		/// </summary>
		private void PrepareDialogue()
		{
			bool leftParticipantAlive = true;
			bool rightParticipantAlive = true;

			leftPortrait.SetActive(leftParticipantAlive && leftCam != null);
			rightPortrait.SetActive(rightParticipantAlive && rightCam != null);

			if (!rightPortrait.activeSelf)
			{
				Vector2 pos = origExitButtonPos;
				pos.x -= 30f;
				(exitButton.transform as RectTransform).anchoredPosition = pos;
			}
			else
				(exitButton.transform as RectTransform).anchoredPosition = origExitButtonPos;
		}

		//iterate list created by schemeText & set useless nulls to rightParticipant
		private void FillMissingParticipants()
		{
			for (int i = 0; i < conversationersList.Count; i++)
			{
				if (conversationersList[i] == null)
				{
					conversationersList[i] = rightParticipant;
				}
			}
		}

		/// <summary>
		/// Returns the object for line n's right portrait: the list entry, or rightParticipant when
		/// that entry is null; a negative n reads entry 0.
		/// </summary>
		private GameObject RightSidePortrait(int n)
		{
			if (n < 0) return conversationersList[0];
			if (conversationersList[n] != null) return conversationersList[n];
			return rightParticipant;
		}

		private void DisplayDialogue(int index)
		{
			if (index < 0 || index >= DialogueCount)
			{
				Debug.LogError("Invalid dialogue index: " + index);
				return;
			}

			DialogueLine line = DialogueLines[index];
			GameObject rightSide = RightSidePortrait(index);

			// When a line's right object has a different camera, the old camera stops and the new
			// one takes over the shared right texture and layer.
			if (rightSide != null)
			{
				ConversationCamera tempCam = rightSide.GetComponentInChildren<ConversationCamera>(true);
				if (tempCam != null && tempCam != rightCam)
				{
					// switching right side participant mid-conversation... 
					if (rightCam != null)
						rightCam.StopRendering();
					rightCam = tempCam;
					rightCam.RT = rightPortraitRT;
					rightPortrait.GetComponentInChildren<RawImage>().material = rightCam.portraitMaterial;
					rightCam.SetupRenderering(rightSide);
					rightCam.TargetLayer = LayerMask.NameToLayer(RIGHT_PORTRAIT_LAYER);
				}
			}

			// This change is stored in the line object, so the line stays Right afterwards,
			// including when CallTriggers picks handlers.
			if (line.talkingPortrait == TalkingSide.Intro)
				line.talkingPortrait = TalkingSide.Right;

			// Arriving at a line fires the previous line's end triggers and then this line's start
			// triggers; the Used flags keep both from running again when paging back and forth.
			if (index > 0)
				CallTriggers(ref DialogueLines[index - 1].endTriggerUsed, DialogueLines[index - 1].endTriggers, DialogueLines[index - 1].talkingPortrait);
			CallTriggers(ref line.startTriggerUsed, line.startTriggers, line.talkingPortrait);

			TalkingPortraitSide = line.talkingPortrait;
			textBox.LayoutText(line.text);

			previousDialogButton.SetActive(CanGoBack);
			nextDialogButton.SetActive(CanGoForward);
			exitButton.SetActive(!CanGoForward);
		}

		/// <summary>
		/// Runs a trigger list once. The speaker's ConversationEvent gets the first try at each
		/// trigger, the listener gets those the speaker did not handle, and any left over are
		/// dropped. Handlers come from leftParticipant and rightParticipant, not from the per-line
		/// right object. The flag is set even if nothing was handled.
		/// </summary>
		private void CallTriggers(ref bool triggerUsed, List<string> triggers, TalkingSide talkingPortrait)
		{
			if (!triggerUsed && triggers != null && triggers.Count > 0)
			{
				ConversationEvent leftHandler = null;
				ConversationEvent rightHandler = null;

				if (leftParticipant != null)
					leftHandler = leftParticipant.GetComponentInChildren<ConversationEvent>();
				if (rightParticipant != null)
					rightHandler = rightParticipant.GetComponentInChildren<ConversationEvent>();

				ConversationEvent speaker = null;
				ConversationEvent listener = null;
				// Any side other than Left, including Intro, counts the right participant as the
				// speaker.
				if (talkingPortrait == ConversationSystem.TalkingSide.Left)
				{
					speaker = leftHandler;
					listener = rightHandler;
				}
				else
				{
					speaker = rightHandler;
					listener = leftHandler;
				}

				List<string> unhandledTriggers = new List<string>(triggers);
				if (speaker != null)
				{
					for (int i = 0; i < unhandledTriggers.Count; ++i)
					{
						if (speaker.HandleTrigger(unhandledTriggers[i]))
						{
							unhandledTriggers.RemoveAt(i);
							--i;
						}
					}
				}
				if (listener != null)
				{
					for (int i = 0; i < unhandledTriggers.Count; ++i)
					{
						if (listener.HandleTrigger(unhandledTriggers[i]))
						{
							unhandledTriggers.RemoveAt(i);
							--i;
						}
					}
				}

				triggerUsed = true;
			}
		}

		public void GoBack()
		{
			--CurrentDialogueIndex;
		}

		public void GoForward()
		{
			++CurrentDialogueIndex;
		}
	}
}
