/*
 * Holds the editor-authored definition of one quest: its level, filter and priority, its intro,
 * lock and key prefabs, the text pools shown at each quest phase, and the flags that decide how
 * the quest ends. Each Get...Text method passes one pool to GetRandomTextOrNull, which picks one
 * entry at random and replaces the #player token with the current player's name. VerifyAssets
 * checks the prefabs and GetQuestKeyInfo searches the key list. KeyCount reports how many keys
 * there are.
 */
using System;
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [CreateAssetMenu(fileName = "NewQuest", menuName = "Adventure Map/Quest definition")]
    public class QuestAsset : ScriptableObject
    {
        [HideInInspector]
        public string questId;

        [Range(0, 10)]
        [Tooltip("Quest level / difficulty, could be used to restrict some quests based on player knowledge")]
        public int questLevel;
        [Tooltip("Quest filter. If this is anything other than empty, the default quest chooser will filter this quest out. Custom quest choosers can use this to do something fancy.")]
        public string filter;

        [Tooltip("Priority: unplayed quests with higher priority (lowest value) are picked first. If there are several with same priority, resulting quest is randomly chosen.")]
        public int questPriority;

        [Header("Prefabs")] public GameObject questIntroPrefab;
        public GameObject questLockPrefab;
        public QuestKeyInfo[] questKeys;

        [Header("Quests texts: \"@translation_key\" or rich text"), Multiline, Tooltip("Text shown when quest is initiated")]
        public string[] introTexts;
        [Multiline, Tooltip("Text shown when quest is in progress")]
        public string[] introInProgressTexts;
        [Multiline, Tooltip("Text shown when keys have been found")]
        public string[] introReadyToTurnInText;
        [Multiline, Tooltip("Text shown when player visits the intro when he still needs to open the lock")]
        public string[] introNeedToOpenLockText;
        [Multiline, Tooltip("Text shown when quest is completed")]
        public string[] completionTexts;
        [Multiline, Tooltip("Text shown when quest is completed and the player comes to visit the lock again")]
        public string[] completionTextsLaterLock;
        [Multiline, Tooltip("Text shown when quest is completed and the player comes to visit the intro again")]
        public string[] completionTextsLaterIntro;
        [Multiline, Tooltip("Text shown when player tries to go through lock before having all the keys")]
        public string[] lockedTexts;

        [Header("Fetch quest"), Tooltip("Fetch quests mean player has to go back to quest intro-object")]
        public bool isFetchQuest;

        /// <summary>
        /// Read by QuestIntroObject and QuestKeyObject: when true, finishing the keys or the fetch
        /// turn-in moves the quest to NeedToOpenLock instead of calling EndQuest.
        /// </summary>
        [Header("Quest key objects"), Tooltip("If false, quest lock is opened when all keys have been found in non-fetch quests, or when intro has been visited with keys in fetch quests.")]
        public bool lockMustBeVisited = true;

        [Tooltip("If true, keys are spawned in random order. Otherwise sequentially.")]
        public bool randomKeyOrder = true;

        [Header("Quest reward")]
        public QuestRewardType rewardType = QuestRewardType.Coins;

        [Tooltip("Show the completion banner")]
        public bool showCompletionBanner = true;
        [Tooltip("How many seconds of delay before showing the quest completion banner")]
        public float delayCompletionBanner = 1.0f;

        public enum QuestRewardType
        {
            None,
            Coins,
        }

        public int KeyCount
        {
            // A null key array counts as zero keys, and QuestIntroObject takes a zero count to
            // mean the quest skips the key phase.
            get { return questKeys == null ? 0 : questKeys.Length; }
        }

        public string GetIntroText()
        {
            return GetRandomTextOrNull(introTexts);
        }

        public string GetIntroInProgressText()
        {
            return GetRandomTextOrNull(introInProgressTexts);
        }

        public string GetIntroReadyToTurnInText()
        {
            return GetRandomTextOrNull(introReadyToTurnInText);
        }

        public string GetIntroNeedToOpenLockText()
        {
            return GetRandomTextOrNull(introNeedToOpenLockText);
        }

        public string GetCompletionText()
        {
            return GetRandomTextOrNull(completionTexts);
        }

        public string GetCompletionTextLock()
        {
            return GetRandomTextOrNull(completionTextsLaterLock);
        }

        public string GetCompletionTextIntro()
        {
            return GetRandomTextOrNull(completionTextsLaterIntro);
        }

        public string GetLockedText()
        {
            return GetRandomTextOrNull(lockedTexts);
        }

        private static string GetRandomTextOrNull(string[] texts)
        {
            // A null or empty pool gives null rather than an empty string, so callers get null
            // when an asset has no text for that phase.
            if(texts == null || texts.Length <= 0)
                return null;
            // The int form of Random.Range excludes the upper bound, so with three texts the index
            // is 0, 1 or 2.
            return HandleKeyWords(texts[UnityEngine.Random.Range(0, texts.Length)]);
        }

        private static string HandleKeyWords(string s)
        {
            if (s == null)
                return s;

            // If there is no current player, the token is replaced with the literal word Test.
            string rep = "Test";
            if (player.PlayerHandler.CurrentPlayer != null) {
                rep = player.PlayerHandler.CurrentPlayer.playerName;
            }
            // String.Replace is case-sensitive and replaces every occurrence, so "Thanks,
            // #player!" becomes "Thanks, Hero!" for a player named Hero, while "#Player" stays
            // unchanged.
            s = s.Replace("#player", rep);

            return s;
        }
        /// <summary>
        /// Returns false as soon as the intro prefab, the lock prefab or any key's prefab is
        /// unassigned; true means all of them are set.
        /// </summary>
        public bool VerifyAssets()
        {
            if (questIntroPrefab == null)
                return false;
            if (questLockPrefab == null)
                return false;
            foreach (var keyInfo in questKeys)
                if (keyInfo.keyPrefab == null)
                    return false;
            return true;
        }

        /// <summary>
        /// Returns the first key whose ID matches ignoring case, or null when none matches.
        /// </summary>
        public QuestKeyInfo GetQuestKeyInfo(string keyID)
        {
            foreach (var qk in questKeys)
                if(qk.keyID.EqualsIgnoreCase(keyID))
                    return qk;
            return null;
        }
    }
}
