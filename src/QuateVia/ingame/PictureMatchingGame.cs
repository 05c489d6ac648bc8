using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{

	/**
	 * This game is designed to assess whether the player can match pictures with their corresponding
	 * words. In the game, there are different versions of the game implemented. In the basic version
	 * (image only), some game items are chosen, and a sound based on one of the selected items is
	 * played. The player is expected to click on an image of the item whose sound was played.
	 * 
	 * There are also text versions of the game. In these, the stimulus sound is played, and the
	 * words corresponding to the sounded item are presented. The user is then expected to click the
	 * item whose sound was played. One text version of the game has pictures of the words, one fades
	 * the pictures out after a delay, and one does not show pictures.
	 * 
	 * The usage of this game version is controlled with the itemType module parameter. There are
	 * different types of items in this game in order to control what is shown in each stimulus.
	 * The options are: TextAndImage, TextAndImageFading, Image, Text. The first one is the base
	 * version with text and pictures. TextAndImageFading fades the pictures out slowly. The Image
	 * option displays the stimulus as an image and Text displays the stimulus as text.
	 */
	public class PictureMatchingGame : BaseTrialGame
	{
		private const float IMAGE_FADE_DURATION = 1f;

		public enum MatchingItemType
		{
			Image,
			TextAndImage,
			TextAndImageFading,
			Text,
		}

		public enum ModuleParams
		{
			[Template( typeof( MatchingItemType ) )]
			ItemType,
		}

		[Header( "PictureMatchingGame" )]
		public RectTransform contentGrid;
		[SerializeField]
		private GameObject levelCanvas;

		/// <summary>
		/// Seconds before the fade starts in TextAndImageFading mode.
		/// </summary>
		[SerializeField]
		[Range( 0, 10 )]
		private float imageFadeDelay = 3f;

		private MatchingItemType itemType;
		private List<UITrialObject> itemsToFade = new List<UITrialObject>();
		private List<int> imageFadeTweens = new List<int>();

		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = new GameLevel( "PictureMatchingGame" );
			level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
			level.contentRawData.Add( "takki" );
			level.contentRawData.Add( "lusikka" );
			level.contentRawData.Add( "kissa" );
			level.contentRawData.Add( "kukka" );
			level.contentRawData.Add( "makkara" );
			level.contentRawData.Add( "päärynä" );
			level.contentRawData.Add( "potta" );
			return level;
		}

		protected override void Start()
		{
			base.Start();

			// Defaults to TextAndImage when the level sets no itemType.
			itemType = adaptation.levelSettings.moduleSettings.GetModuleParam( ModuleParams.ItemType, MatchingItemType.TextAndImage );

			// Destroy the items that are in the scene hierarchy, otherwise there will be extra items
			// visible (those that are in the hierarchy already)
			for ( int i = this.contentGrid.childCount - 1; i >= 0; i-- ) {
				Destroy( contentGrid.GetChild( i ).gameObject );
			}

			// This method picks the background and starts the trial only when there are no
			// background scenes.
			if ( backgroundScenes == 0 ) {
				UseTemplateBackground();
				PlayLevelInstructionsAndStartTrial( 0.2f );
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Pending fades are stopped so no tween keeps driving images after this game is
			// destroyed.
			StopImageFadeTweens();
		}

		internal protected override List<TrialItem> GenerateTrial()
		{
			List<TrialItem> items = activeTrial.Items;

			GridLayoutGroup gridLayout = contentGrid.GetComponent<GridLayoutGroup>();
			gridLayout.enabled = true;
			levelCanvas.SetActive( true );

			UIItemFactory uiFactory = (UIItemFactory)trialItemFactory;
			// Fades left over from the previous trial are stopped here, so none is still running
			// when the new grid is shown.
			StopImageFadeTweens();
			itemsToFade.Clear();
			List<UITrialObject> contentNodes = uiFactory.GenerateGridTrial( items, gridLayout, false );
			List<TMP_Text> texts = new List<TMP_Text>( contentNodes.Count );

			if ( gridLayout.constraintCount > 2 ) {
				// Quarters the gap when the constraint count is above two, e.g. spacing 40 becomes
				// 10.
				gridLayout.spacing *= 0.25f;
			}

			// Rebuilds now so the grid cells have their final size before the anchors, offsets and
			// text sizes below are set.
			LayoutRebuilder.ForceRebuildLayoutImmediate( contentGrid );

			for ( int i = 0; i < contentNodes.Count; i++ ) {
				UITrialObject trialObject = contentNodes[ i ];

				Image parent = trialObject.GetComponent<Image>();
				parent.color = Color.white;

				// This restores what a fade leaves behind: the tween drives the image alpha to 0,
				// and its completion handler disables the Image.
				trialObject.itemImage.enabled = true;
				trialObject.itemImage.color = Color.white;

				if ( trialObject.itemImage != null ) {
					// Hide images only if MatchingItemType is set to Text
					trialObject.itemImage.gameObject.SetActive( itemType != MatchingItemType.Text );
				}

				// Without a visible image, the text stretches over the whole card, inset 25 units
				// on each side.
				if ( trialObject.itemImage == null || !trialObject.itemImage.gameObject.activeSelf ) {
					RectTransform textRt = trialObject.text.rectTransform;
					textRt.anchorMax = new Vector2( 1f, 1f );
					textRt.anchorMin = new Vector2( 0f, 0f );
					textRt.offsetMin = new Vector2( 25, 25 );
					textRt.offsetMax = new Vector2( -25, -25 );
				}

				if ( trialObject.Item != null ) {
					if ( itemType == MatchingItemType.Image ) {
						trialObject.text.enabled = false;
						RectTransform imgRt = trialObject.itemImage.rectTransform;
						imgRt.offsetMin = new Vector2( 25, 25 );
						imgRt.offsetMax = new Vector2( -25, -25 );
					}
					else {
						texts.Add( trialObject.text );
					}
				}

				trialObject.gameObject.StopPulseAnimation();
				trialObject.GetComponent<CanvasGroup>().alpha = 1f;

				Button button = trialObject.GetComponent<Button>();
				// Clears listeners added by an earlier call; otherwise one click would report the
				// item several times.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener( () => {
					ItemClicked( trialObject );
				} );

				if ( itemType == MatchingItemType.TextAndImageFading ) {
					itemsToFade.Add( trialObject );
				}
			}

			// When the adaptation changes, this visual updates the instruction text to the possible new target
			this.SetTrialInstruction();

			// Play immediately a possible new target audio whenever the adaptation has changed
			PlayTrialInstruction( 0, null );

			// Only texts from cards that show text were collected, so image-only cards do not
			// affect the normalized size.
			ItemTextResizer.NormalizeTextSizeTMP( texts, true );

			if ( itemType == MatchingItemType.TextAndImageFading ) {
				FadeImagesDelayed( imageFadeDelay );
			}

			return items;
		}

		private void StopImageFadeTweens()
		{
			// Returns early when no GoKitLite instance exists, so OnDestroy does not access
			// GoKitLite.instance then.
			if ( !GoKitLite.HasInstance ) {
				return;
			}

			foreach ( int id in imageFadeTweens ) {
				GoKitLite.instance.stopTween( id );
			}
			imageFadeTweens.Clear();
		}

		/** Fade item images slowly, typically used to make image clues go invisible slowly. */
		private void FadeImagesDelayed( float delay )
		{
			foreach ( UITrialObject o in itemsToFade ) {
				var tween = GoKitLite.instance.GraphicColorTo( o.itemImage, IMAGE_FADE_DURATION,
					new Color( 1f, 1f, 1f, 0f ) );
				tween.setDelay( delay )
				     .setEaseFunction( GoKitLiteEasing.Linear.EaseNone )
				     .setCompletionHandler( tr => {
					     Image i = tr.GetComponent<Image>();
					     if ( i != null ) {
						     i.enabled = false;
					     }
				     } );
				imageFadeTweens.Add( tween.getId() );
			}
		}

		/** Method to create an event and send it forward. */
		private void ItemClicked( UITrialObject trialObject )
		{
			BaseEvent e = new BaseEvent();
			e.sender = trialObject.gameObject;
			itemBehaviour.ItemClicked( e );
		}

	}
}
