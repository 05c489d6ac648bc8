using System;
using QuateVia.adventuremap;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.U2D;

public class ProgressFeedback
{
	//type: 0) letters, 1) syllables, 2) words
	internal static float MaximumWordProgress;


	public static bool CanGetProgress(GameLevel level)
	{
		// No progress at all when the adventure map turns collection off.
		if (!QuateVia.game.GameSettings.adventureMapSettings.collectProgress)
		{
			return false;
		}


		if (level == null)
		{
			return false;
		}

		// Checks settings but then reads moduleSettings.
		if (level.settings == null)
		{
			return false;
		}

		// A negative type means the level gives no progress; otherwise progress is possible until
		// the count reaches the maximum.
		if (level.moduleSettings.progressType >= 0 && GetCurrentValue(level.moduleSettings.progressType) < GetMaxValue(level.moduleSettings.progressType))
		{
			return true;
		}

		//progress is full for this type
		return false;

	}

	public static Sprite GetProgressIcon(GameLevel level)
	{
		if (level == null)
			return null;

		// The icon is not defined per sprite but per atlas and type.
		var atlas = Resources.Load<SpriteAtlas>("ProgressFeedbackIcons");
		// Icons are named by type number, such as ProgressFeedbackIcon2 for words.
		return atlas.GetSprite("ProgressFeedbackIcon" + level.moduleSettings.progressType);
	}

	// Maximum values: letters come from the game settings, syllables and words are fixed.
	public static int GetMaxValue(int type)
	{
		if (type == 0)
		{
			return QuateVia.game.GameSettings.generalSettings.letterScreenLetters.Length; //LearnedLetters
		}
		else if (type == 1)
		{
			return 40; //ReadSyllables
		}
		else if (type == 2)
		{
			return 20; //ReadWords
		}

		// Unknown types have maximum 0, so they never allow progress and show 0 percent.
		return 0;
	}

	// Gets player progress for letters, syllables or words
	public static int GetCurrentValue(int type)
	{
		if (QuateVia.player.PlayerHandler.CurrentPlayer == null || QuateVia.player.PlayerHandler.CurrentPlayer.progress == null)
			return 0;

		// Defauls to 0 if not found
		return QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetFromDictionary<int, int>(ProgressID.ProgressFeedback, type, 0);
	}

	/// <summary>
	/// Returns percentage of progress of the specified type.
	/// </summary>
	/// <param name="type">Progress type. Known values: 0 = letters, 1 = syllables, 2 = words.</param>
	/// <returns>A value between 0 and 1.</returns>
	internal static float ProgressPercent(int type)
	{
		var a = GetCurrentValue(type);
		var b = GetMaxValue(type);
		// A zero maximum, such as an empty letter list, gives 0 instead of dividing by zero.
		if (b > 0)
			return (float)a / b;
		else
			return 0;
	}

	/// <summary>
	/// Gets the progress type of the given level.
	/// </summary>
	/// <param name="l">The level. Can be null.</param>
	/// <returns>The progress type, or -1 if the level or its settings were null.</returns>
	internal static int GetProgressType(GameLevel l)
	{
		if (l == null)
			return -1;
		if (l.settings == null)
			return -1;
		return l.moduleSettings.progressType;
	}
}
