/*
 * Lets the user pick one level from a button per level stream, a toggle per level of the chosen
 * stream, and a dropdown that limits the toggles to assessment levels. Choosing a stream or a
 * filter rebuilds the toggles through ShowStreamLevels. Selecting a toggle stores selectedLevel
 * and enables applyButton, and LevelSelectionConfirmed hands that level to OnLevelSelected before
 * returning to the previous menu. In both holders child 0 is the model, so list item i sits at
 * child i+1.
 */
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.ui.menus
{
public class LevelPickerMenu : BaseMenu
{
	public delegate void LevelDelegate(GameLevel level);

	[Header("LevelPickerMenu")]
	[SerializeField]
	GameObject streamButtonModel;
	[SerializeField]
	Transform streamButtonsHolder;
	[SerializeField]
	GameObject levelButtonModel;
	[SerializeField]
	Transform levelButtonsHolder;
	[SerializeField]
	ToggleGroup levelSelectionGroup;
	[SerializeField]
	Button applyButton;
	[SerializeField]
	TMP_Dropdown levelFilterDropdown;
	[Space, SerializeField]
	LevelIconCollection levelIcons;
	[SerializeField]
	Sprite missingLevelIconSprite;
	[SerializeField]
	Sprite demoLevelIconSprite;
	[SerializeField]
	Color assessmentColor = Color.white;

	/// <summary>
	/// Starts at -1 so the first ShowStreamLevels(0) call from Start is not skipped as a repeat.
	/// </summary>
	int selectedStreamIndex = -1;
	GameLevel selectedLevel;
	Button selectedStreamButton;
	Color defaultStreamButtonColor;
	Color defaultLevelButtonColor;
	List<GameLevelStream> streams;
	LevelFilter levelFilter = LevelFilter.AllLevels;
	public LevelDelegate OnLevelSelected;

	private void Start()
	{
		streams = GameLevels.Instance.GetStreamsReference();

		// Generate the selection buttons so that we easily can update their text in Unity Editor
		for(int i = 0; i < streams.Count; ++i)
		{
			CreateStreamButton(i);
		}
		streamButtonModel.SetActive(false);
		defaultStreamButtonColor = streamButtonModel.GetComponent<Image>().color;
		defaultLevelButtonColor = levelButtonModel.GetComponent<Image>().color;

		applyButton.interactable = false;

		// Runs before the dropdown is filled, while levelFilter is still AllLevels.
		ShowStreamLevels(0);

		List<string> filterOptions = new List<string>();
		// Options are added in LevelFilter order, so LevelFilterChanged can cast the dropdown
		// index directly to the enum.
		filterOptions.Add(Language.Get("levelPicker_filterAllLevels"));
		filterOptions.Add(Language.Get("levelPicker_filterAssessmentLevels"));
		levelFilterDropdown.AddOptions(filterOptions);
		levelFilterDropdown.onValueChanged.AddListener(LevelFilterChanged);
	}

	internal override void OnShowMenu()
	{
		// All buttons are off by default
		levelSelectionGroup.SetAllTogglesOff();
	}

	public void LevelSelectionConfirmed()
	{
		if( OnLevelSelected != null )
		{
			// Called with whatever selectedLevel holds, and the menu goes back whether or not a
			// listener is set.
			OnLevelSelected( selectedLevel );
		}
		this.BackToPreviousMenu();
	}

	void ShowStreamLevels(int streamIndex, bool forceRefresh = false)
	{
		// Clicking the stream already shown does nothing unless forceRefresh is set, as it is
		// after a filter change.
		if( !forceRefresh && streamIndex == selectedStreamIndex )
		{
			return;
		}
		
		// Turning the toggles off runs their current listeners with false. That clears
		// selectedLevel and disables applyButton before the buttons are reused.
		levelSelectionGroup.SetAllTogglesOff();
		// ApplyLevelFilter removes levels from this returned stream, not from the entry in
		// streams.
		var stream = GameLevels.Instance.CopyStream( streams[streamIndex], true );
		ApplyLevelFilter( ref stream );
		int playableLevelsCount = stream.streamLevels.Count;
		// Check if we have enough level buttons
		while( levelButtonsHolder.childCount -1 < stream.streamLevels.Count )
		{
			Instantiate( levelButtonModel, levelButtonsHolder );
		}

		// Show needed amount of buttons
		for(int i = 1; i < levelButtonsHolder.childCount; ++i) // Ignoring 0 index as it contains the prefab model.
		{
			// Children 1 to playableLevelsCount are shown, and surplus ones left from a longer
			// stream are hidden.
			levelButtonsHolder.GetChild(i).gameObject.SetActive( i < playableLevelsCount+1);
		}

		// Assign data to the level buttons
		for(int i = 0; i < playableLevelsCount; ++i)
		{
			Transform buttonTrans = levelButtonsHolder.GetChild( i+1 );
			var button = buttonTrans.gameObject;
			GameLevel level = stream.streamLevels[i];

			button.transform.Find("Text").GetComponent<TMP_Text>().text = level.VisibleName;

			button.transform.Find("SupportLevel").gameObject.SetActive(level.IsSupportLevel);

			bool isDemoLevel = level.settings != null && level.analysisSettings.levelIntention == LevelIntention.DEMO;
			bool isAssessmentLevel = level.settings != null && level.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL;


			button.transform.Find("LevelIcon").GetComponent<Image>().sprite = level.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite);

			var toggle = button.GetComponent<Toggle>();
			toggle.isOn = false;
			toggle.interactable = !isDemoLevel; // unselectable demo levels!
			// Buttons are reused across streams, so the old listeners are dropped before this
			// level is bound.
			toggle.onValueChanged.RemoveAllListeners();
			toggle.onValueChanged.AddListener( ( bool selected ) => LevelSelected( selected, level ) );
			toggle.image.color = isAssessmentLevel ? assessmentColor : defaultLevelButtonColor;

			TouchTooltipTrigger tooltip = button.GetComponentInChildren<TouchTooltipTrigger>();
			if( tooltip != null )
			{
				tooltip.tooltipText = level.description;
			}
		}
		levelButtonModel.SetActive(false);

		if(selectedStreamButton != null)
		{
			selectedStreamButton.image.color = defaultStreamButtonColor;
		}

		// The previous stream button gets its default color back and the new one is tinted white.
		Button highlightedStreamButton = streamButtonsHolder.GetChild(streamIndex + 1). GetComponent<Button>();
		selectedStreamIndex = streamIndex;
		selectedStreamButton = highlightedStreamButton;
		highlightedStreamButton.image.color = Color.white;
	}

	private void ApplyLevelFilter (ref GameLevelStream stream)
	{
		switch( levelFilter )
		{
			case LevelFilter.AllLevels:
				break;

			case LevelFilter.AssessmentsOnly:
			{
				// Walks backwards so RemoveAt does not shift levels not yet checked. Levels
				// without settings are removed as well.
				for( int i = stream.streamLevels.Count-1; i >= 0; --i )
				{
					var level = stream.streamLevels[i];
					if( level.settings == null || level.analysisSettings.levelIntention != LevelIntention.ASSESSMENT_LEVEL )
					{
						stream.streamLevels.RemoveAt( i );
					}
				}
				break;
			}
		}
	}

	private void LevelFilterChanged (int filter)
	{
		var lastFilter = levelFilter;
		levelFilter = (LevelFilter)filter;
		if( lastFilter != levelFilter )
		{
			ShowStreamLevels( selectedStreamIndex, true );
		}
	}

	void LevelSelected( bool selected, GameLevel level )
	{
		if(selected)
		{
			selectedLevel = level;
		}
		else
		{
			selectedLevel = null;
		}
		applyButton.interactable = (selectedLevel != null);
	}

	void CreateStreamButton(int streamIndex)
	{
		GameObject instance = Instantiate( streamButtonModel, streamButtonsHolder );
		instance.GetComponentInChildren<TMP_Text>().text = streams[streamIndex].streamName;
		Button button = instance.GetComponent<Button>();
		button.onClick.AddListener( () => ShowStreamLevels(streamIndex) );
	}

	enum LevelFilter
	{
		AllLevels = 0,
		AssessmentsOnly = 1
	}
}
}
