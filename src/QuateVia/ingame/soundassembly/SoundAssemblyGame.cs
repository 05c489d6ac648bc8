/*
 * Runs a listening trial: it first shows only a speaker panel while one sound plays, then reveals
 * the answer items to click. Start caches the factory and adaptation as their sound-assembly types
 * and finds the answer layout. GenerateTrial builds the items and queues the sound. SoundPlayed,
 * which runs when the sound ends or cannot be made, swaps the speaker for the answers. The current
 * clip is kept for replays and destroyed before the next trial and on teardown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.sound;
using QuateVia.levels;

namespace QuateVia.ingame.soundassembly
{
    public class SoundAssemblyGame : BaseTrialGame
    {
		[Header("Sound Assembly Game")]
		[SerializeField]
		private Animator speakerAnim;

		[SerializeField]
		private GameObject speakerPanel;

		[SerializeField]
		private RectTransform answerPanel;

		// Layout group to disable while items are moving around, to remove layout which
		// will otherwise take over the item transitions.
		private UnityEngine.UI.LayoutGroup answerLayout;

		#region Private variables

		private UIItemFactory			itemFactory;
		SoundAssemblyAdaptation			assemblyAdaptation;

		// Audio clip to be replayed.
		AudioClip lastTrialAudio = null;             

		#endregion

		#region Level testing

		/// <summary>
		/// Uses the stored test level only when the launch game is SoundAssembly; any other ID, or
		/// a missing level, falls through to the built-in level.
		/// </summary>
		public override GameLevel GetLevelForTesting() {
			GameLevel testLevel = null;

			GameID gameID = LaunchConfig.Instance.gameID;
			switch (gameID) {
				case GameID.SoundAssembly:
					testLevel = QuateVia.levels.GameLevels.Instance.GetLevel("Testing:SoundAssembly", true);
					break;
			}

			if (testLevel == null)
			{
				// Built-in fallback level: two content groups of image-and-sound entries, the
				// default sound folder, and the itemOccurs parameter set to 3.
				testLevel = new GameLevel("SoundAssembly");
				testLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
				testLevel.adaptationSettings.AddAdaptationParam(SoundAssemblyAdaptation.AdaptationParams.itemOccurs, 3);
				testLevel.AddContentRawData("group:");
				testLevel.AddContentRawData("kori image=\"graphics/phonology/basket\" sound=\"kori|ko-ri\"");
				testLevel.AddContentRawData("koju image=\"graphics/phonology/stand\" sound=\"koju|ko-ju\"");
				testLevel.AddContentRawData("koru image=\"graphics/phonology/trinket\" sound=\"koru|ko-ru\"");
				testLevel.AddContentRawData("koho image=\"graphics/phonology/float\" sound=\"koho|ko-ho\"");
				testLevel.AddContentRawData("group:");
				testLevel.AddContentRawData("pato image=\"graphics/phonology/dam\" sound=\"pa-to\"");
				testLevel.AddContentRawData("pata image=\"graphics/phonology/cauldron\" sound=\"pa-ta\"");
				testLevel.AddContentRawData("palo image=\"graphics/phonology/fire\" sound=\"pa-lo\"");
			}

			ApplyFeedbackTestSettings(testLevel);
			
			return testLevel;
		}

		#endregion

		#region Core Unity methods

		protected override void Awake() {
			base.Awake();
			speakerPanel.SetActive(false);
		}

		protected override void Start()
		{
			base.Start();

			// Precondition: the factory must be a UIItemFactory and the adaptation a
			// SoundAssemblyAdaptation, or these casts throw InvalidCastException.
			itemFactory = (UIItemFactory)this.trialItemFactory;

			assemblyAdaptation = (SoundAssemblyAdaptation)this.adaptation;

			// its on the same gameobject as the answer panel
			answerLayout = answerPanel.GetComponentInChildren<UnityEngine.UI.LayoutGroup>();
		}

		protected override void OnDestroy() {
			UnloadAudioClip();
			base.OnDestroy();
		}

		// Unload last audio clip if playing a word as last instruction
		private void UnloadAudioClip() {
			if (lastTrialAudio != null) {
				// Destroys the clip obtained from PrepareSound; clearing the field makes a second
				// call do nothing.
				DestroyImmediate(lastTrialAudio, false);
				lastTrialAudio = null;
			}
		}

		#endregion

		#region Trial events

		protected internal override List<TrialItem> GenerateTrial()
		{
			// Releases the previous trial's clip before a new one is prepared, so at most one clip
			// is held at a time.
			UnloadAudioClip();

			List<TrialItem> trialItems = activeTrial.Items;

			// activate layout
			answerLayout.enabled = true;

			// enable canvas of the items
			var canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
			if (canvas != null) {
				canvas.enabled = true;
			}

			// If several items are targets, the last one's preset sound wins; with no target, the
			// value stays null and is passed on unchanged.
			string overrideSound = null;
			// create a model item for each item
			foreach (TrialItem item in trialItems)
			{
				if (item.isTarget) {
					overrideSound = item.presetSoundName;
				}

				UITrialObject itemObj = itemFactory.CreateItem(item) as UITrialObject;
				itemObj.GetComponent<CanvasGroup>().alpha = 1f;

				// attach event listener to each created item
				Button btn = itemObj.GetComponentInChildren<Button>();
				// Clearing first leaves exactly one handler per button; itemObj is declared inside
				// the loop, so each lambda captures its own item.
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() => { ItemClicked(itemObj); });

				// stop pulsing
				itemObj.gameObject.StopPulseAnimation();
			}

			// The answers stay hidden and the speaker animates until SoundPlayed runs.
			answerPanel.gameObject.SetActive(false);
			speakerPanel.SetActive(true);
			speakerAnim.SetBool(LevelInstructions.SoundPlayingID, true);

			PlayCustomTrialInstruction(overrideSound, new SoundListener(SoundPlayed));
			return trialItems;
		}

		/// <summary>
		/// Ignores its argument, which is null when no clip could be made, so the answers still
		/// appear; replay is offered only when replays are allowed.
		/// </summary>
		private void SoundPlayed(QueuedSound sound) {
			speakerAnim.SetBool(LevelInstructions.SoundPlayingID, false);
			answerPanel.gameObject.SetActive(true);

			if (adaptation.levelSettings.trialSettings.allowedSoundReplays > 0) {
				replayButton.SetActive(true);
				replayButton.SetClickable(true);
			}
		}

		private void PlayCustomTrialInstruction(string soundName, SoundListener soundPlayedListener) {
			AudioClip clip = null;
			// Exceptions from PrepareSound are logged rather than thrown, which leaves clip null
			// so the warning branch below still calls the listener.
			try {
				clip = assemblyAdaptation.PrepareSound(soundName);
				lastTrialAudio = clip;
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}

			if (clip == null) {
				Debug.LogWarning("Could not get sound clip from adaptation for " + soundName + "!");

				if (soundPlayedListener != null) {
					soundPlayedListener(null);
				}
			}
			else {
				QueueTrialSound(clip, soundPlayedListener);
			}
		}

		private void QueueTrialSound(AudioClip sound, SoundListener soundPlayedListener)
		{
			// With full logging, the start event is logged now and the end event after the
			// caller's listener, by wrapping that listener; otherwise the listener is passed
			// straight through.
			SoundListener completedListener = null;

			if (GameSettings.logging.fullLogs){
				GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);

				completedListener = (QueuedSound queuedSound) => {
					if (soundPlayedListener != null) soundPlayedListener(queuedSound);
					GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
				};
			}
			else{
				completedListener = soundPlayedListener;
			}

			this.trialSoundEngine.QueueSound(sound, completedListener);
		}

		protected internal override void ReplayStimuliInternal()
		{
			// Replays the stored clip with no listener, so the speaker animation and the answer
			// panel stay as they are.
			QueueTrialSound(lastTrialAudio, null);
		}

		/// <summary>
		/// Toggles the whole items canvas; the items list is not used.
		/// </summary>
		public void OnSetTrialItemsVisible(List<BaseTrialObject> items, bool visible) {
			Canvas canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
			if (canvas != null) {
				canvas.enabled = visible;
			}
		}

		/// <summary>
		/// Forwards the click as a BaseEvent whose sender is the item's GameObject.
		/// </summary>
		private void ItemClicked(UITrialObject trialObject) {
			BaseEvent evt = new BaseEvent();
			evt.sender = trialObject.gameObject;

			itemBehaviour.ItemClicked(evt);

			// deactivate layout
			answerLayout.enabled = false;
		}

		protected override void CancelTrial()
		{
			base.CancelTrial();

			// deactivate layout
			answerLayout.enabled = false;
		}

		#endregion
	}
}
