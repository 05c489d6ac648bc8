using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
	/**
	 * This game presents a statement, which the player evaluates and answers by clicking the button
	 * labeled as either true or false. A given level is defined by a list of statements, their
	 * evaluation (true or false) and the feedback they produce after the player has answered as a
	 * separate item with group "feedback" included. Any feedback item in a level is spoken to the
	 * player but not evaluated by him/her.
	 */
	public class QuestionnaireGame : BaseTrialGame
	{
		public enum ModuleParams
		{
			[Template( typeof( float ) )]
			textCharacterSpacing,
			[Template( typeof( bool ) )]
			pauseTimeOutTimerWhenTrialIsNotActive,
		}

		[Header( "QuestionnaireGame" )]
		[SerializeField]
		private TextMeshProUGUI questionText;
		public GameObject question;
		public GameObject trueButton;
		public GameObject falseButton;

		public bool PauseTimeOutTimerWhenTrialIsNotActive { get; private set; }

		public string QuestionText {
			get { return questionText.text; }
			set {
				if ( string.IsNullOrEmpty( value ) ) {
					// Hide potential stimulus text if there was text from the previous trial
					questionText.text = " ";
				}
				else {
					questionText.text = value;
				}
			}
		}

		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = new GameLevel( "FluencyTest" );

			level.settings.instructionSettings.instructionsText =
				"Lue lause ja vastaa, onko lause totta vai ei. " +
				"Yritä saada mahdollisimman monta oikeaa vastausta ennen kuin aika loppuu!";

			level.settings.adaptationSettings.practiceTrialsInBeginning = 1;

			// Each group holds a MODEL statement followed by its answers, and target="true" marks
			// the correct one. The third group has a single answer, so the false button is hidden.
			level.contentRawData.Add( "group:" );
			level.contentRawData.Add( "\"Maitoa voi juoda.\" itemType=\"MODEL\"" );
			level.contentRawData.Add( "Oikein. target=\"true\" sound=\"\"" );
			level.contentRawData.Add( "Väärin." );

			level.contentRawData.Add( "group:" );
			level.contentRawData.Add( "\"Pallo on pyöreä.\" itemType=\"MODEL\"" );
			level.contentRawData.Add( "Oikein. target=\"true\" sound=\"\"" );
			level.contentRawData.Add( "Väärin." );

			level.contentRawData.Add( "group:" );
			level.contentRawData.Add( "\"Väliaika.\" itemType=\"MODEL\"" );
			level.contentRawData.Add( "Jatketaan... image=\"-\" target=\"true\" sound=\"\"" );

			level.contentRawData.Add( "group:" );
			level.contentRawData.Add( "\"Neliö on pyöreä.\" itemType=\"MODEL\"" );
			level.contentRawData.Add( "Oikein." );
			level.contentRawData.Add( "Väärin. target=\"true\" sound=\"\"" );

			ApplyFeedbackTestSettings( level );

			return level;
		}

		protected override void Start()
		{
			base.Start();

			Game.Instance.PauseEvent += HandlePauseEvent;

			// The estonian Grapho game version has a bigger character spacing, which makes the
			// answer texts bigger in the questionnaire game.
			float textSpacing = GetModuleParam( ModuleParams.textCharacterSpacing, 0f );
			// Zero, the default, keeps the prefab spacing. Inactive children are included so
			// hidden answer texts are also changed.
			if ( textSpacing > 0 ) {
				var texts = question.GetComponentsInChildren<TextMeshProUGUI>( true );
				foreach ( var text in texts ) {
					text.characterSpacing = textSpacing;
				}
			}

			// Defaults to false when the level does not set it.
			PauseTimeOutTimerWhenTrialIsNotActive =
				GetModuleParam( ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false );
			UseTemplateBackground();
			PlayLevelInstructionsAndStartTrial( 0.2f );
			MenuManager.Instance.OnEnteringMenusListener += AddKeyInputToLevelInstructions;

			trueButton.AddEventListener<MouseClickedEvent>( itemBehaviour.ItemClicked );
			falseButton.AddEventListener<MouseClickedEvent>( itemBehaviour.ItemClicked );

			trueButton.AddComponent<ItemHolder>();
			falseButton.AddComponent<ItemHolder>();
		}

		/// <summary>
		/// Only a menu with LevelInstructions gets key input: Return and Space are bound to its
		/// play button.
		/// </summary>
		public void AddKeyInputToLevelInstructions( GameObject menu )
		{
			LevelInstructions levelInstructions = menu.GetComponent<LevelInstructions>();
			if ( levelInstructions != null ) {
				Transform playButton = menu.transform.Find( "PlayButton" );
				var input = playButton.gameObject.AddComponent<QuestionnaireButtonKeyInput>();
				input.keys = new[] { KeyCode.Return, KeyCode.Space };
			}

		}

		protected override void OnDestroy()
		{
			// Game.Instance may already be gone during teardown. Unsubscribing keeps the pause
			// event from calling into a destroyed game.
			if ( Game.Instance != null ) {
				Game.Instance.PauseEvent -= HandlePauseEvent;
			}
			base.OnDestroy();
		}

		private bool questionActivityBeforePause;
		private bool instructionTextActivityBeforePause;

		/// <summary>
		/// Remembers which views were active when pausing, hides them, and restores that state on
		/// resume.
		/// </summary>
		private void HandlePauseEvent( bool pauseStatus, PauseCause cause )
		{
			if ( question != null ) {
				if ( pauseStatus ) {
					questionActivityBeforePause = question.activeSelf;
					question.SetActive( !pauseStatus );
				}
				else {
					question.SetActive( questionActivityBeforePause );
				}
			}
			if ( levelInstructionsText != null ) {
				if ( pauseStatus ) {
					instructionTextActivityBeforePause = levelInstructionsText.activeSelf;
					levelInstructionsText.SetActive( !pauseStatus );
				}
				else {
					levelInstructionsText.SetActive( instructionTextActivityBeforePause );
				}
			}
		}

		protected internal override void SetTrialInstruction()
		{
			// do nothing, instruction texts don't make sense in a questionnaire
		}

		internal protected override List<TrialItem> GenerateTrial()
		{
			SetTrialInstruction();

			question.SetActive( true );
			// Search for a MODEL item and use it as stimulus string
			QuestionText = null;
			foreach ( TrialItem i in activeTrial.Items ) {
				if ( i.itemType == ItemType.MODEL ) {
					QuestionText = i.RichText;
					break;
				}
			}
			questionText.enabled = true;

			GameObject[] buttons = { trueButton, falseButton };
			int currentItem = 0;
			// Buttons take the non-MODEL items in list order. For MODEL, "Oikein.", "Väärin." the
			// true button gets "Oikein." and the false button gets "Väärin.". A group with only
			// one answer leaves the false button hidden.
			for ( int i = 0; i < buttons.Length; i++ ) {
				while ( currentItem < activeTrial.Items.Count &&
				        activeTrial.Items[ currentItem ].itemType == ItemType.MODEL ) {
					currentItem++;
				}
				TrialItem item = currentItem >= activeTrial.Items.Count ? null :
					activeTrial.Items[ currentItem++ ];
				buttons[ i ].SetActive( item != null );
				SetItem( buttons[ i ], item );
				if ( item != null ) {
					trialItemFactory.SetTrialItemParent( buttons[ i ].transform, true, true );
				}
				buttons[ i ].SetClickable( true );
			}

			// The trial counts as animating until the instruction sound finishes; the callback
			// clears the flag.
			trialBehaviour.trialAnimPlaying = true;
			SoundListener cb = ( QueuedSound sound ) => {
				trialBehaviour.trialAnimPlaying = false;
			};
			PlayTrialInstruction( 0, cb, false );

			return activeTrial.Items;
		}

		private void SetItem( GameObject button, TrialItem item )
		{
			var item1 = button.GetComponent<TrialQuestionnaireObject>();
			item1.ResetTrialObject();
			item1.Item = item;
			// Without an item, the trial object is deactivated.
			item1.ItemState = item == null ? BaseTrialObject.TrialItemState.DEACTIVATED :
				BaseTrialObject.TrialItemState.ACTIVE;
		}
	}

}
