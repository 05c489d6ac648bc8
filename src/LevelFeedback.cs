/*
 * Holds one feedback entry: an id, an importance, a show interval and two index-aligned lists of
 * texts and sounds. AddText appends to both lists together, and AddGenericGood picks one
 * slash-separated localized phrase and pairs it with the sound of the same index.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.sound;
using UnityEngine;
using Localization;

public class LevelFeedback
{
    public enum LevelFeedbackID
    {
        LearnedLetter,

        LevelDone, NoRush,

        PracticeMakesPerfect,

        BetterThanLastTime, GoodSpeed, MoreSpeed,

        ErrorInWord, ReverseReading, LetterMistake,
        
        Duration,
    }

    public enum LevelFeedbackImportance
    {
        Trivial,
        Normal,
        Critical
    }

    public List<string> texts = new List<string>();
    public List<RandomSound> sounds = new List<RandomSound>();
    public LevelFeedbackID id;
    public LevelFeedbackImportance importance = LevelFeedbackImportance.Normal;
    internal int showInterval;

    public LevelFeedback(LevelFeedbackID id, int showInterval)
    {
        this.id = id;
        this.showInterval = showInterval;
    }

    internal void AddText(string text, RandomSound sound)
    {
        texts.Add(text);
        sounds.Add(sound);
    }

    internal void AddGenericGood()
    {
        var textList = Language.Get("feedback_genericGoodExclamation");
        var split = textList.Split('/');
        // The int overload of Random.Range excludes the maximum, so i is always a valid index,
        // e.g. "a/b/c" yields 0 to 2.
        var i = Random.Range(0, split.Length);

        // The sound name is built from the same index, so phrase n must match sound "praise" + n.
        AddText(split[i], ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "praise" + i));
    }
}
