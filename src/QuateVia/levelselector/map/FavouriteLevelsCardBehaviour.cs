/*
 * A map card that replaces the pawns of the last level batch with favourite levels configured per
 * game. CheckLevelNames picks the entry whose gameID matches the launch configuration's game ID as
 * a string, and logs which of its levels exist. The result is cached only after a match; both
 * CanUse and Use depend on it. Use starts PlayCard, which plays a disappear effect and fades out
 * the current pawns. PlayCard then fills the batch with new levels and plays their appear
 * cinematics before telling the card that its use has ended.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QuateVia.levelselector.map {
	public class FavouriteLevelsCardBehaviour : BaseMapCardBehaviour {

        /// <summary>
        /// An instance is spawned at each cleared pawn's bounds center and destroyed after 2.5
        /// seconds.
        /// </summary>
        public ParticleSystem disappearingEffectPrefab;

        [System.Serializable]
        public class GameLevelNames
        {
            [Tooltip("Game ID string that must match the GameID enum!")]
            public string gameID;
            public string[] levelNames;
        }

        [Header("Favourite levels per game")]
        [SerializeField]
        private GameLevelNames[] favouriteLevelNames;

        private GameLevelNames currentLevelNames;
        /// <summary>
        /// This is set only on a match, so a missing entry is searched for again on every call.
        /// </summary>
        private bool levelsVerified = false;

        private void CheckLevelNames()
        {
            if (levelsVerified)
            {
                return;
            }

            currentLevelNames = null;
            foreach (GameLevelNames gn in favouriteLevelNames)
            {
                if (gn.gameID.EqualsIgnoreCase(LaunchConfig.Instance.gameID.ToString()))
                {
                    currentLevelNames = gn;
                    break;
                }
            }

            if (currentLevelNames == null)
            {
                Debug.LogWarning("Didn't find favourite levels for this game: " + LaunchConfig.Instance.gameID);
                return;
            }

            Debug.Log("Found " + currentLevelNames.levelNames.Length + " favourite levels for this game: " + currentLevelNames.gameID);
            foreach (string levelName in currentLevelNames.levelNames)
            {
                // This lookup only logs. Level names that aren't found stay in the list and are
                // still added by the named-level path.
                QuateVia.levels.GameLevel level = QuateVia.levels.GameLevels.Instance.GetLevel(levelName, false);
                if (level == null)
                {
                    Debug.LogWarning("Didn't find favourite level card level " + levelName);
                }
                else
                {
                    Debug.Log(" - found level " + levelName);
                }
            }
            levelsVerified = true;
        }

        public override float AfterUseDelay
        {
            get { return 2.5f; }
        }

        public override bool CanUse()
        {
            CheckLevelNames();
            if (currentLevelNames == null)
            {
                return false;
            }
            return true;
        }

        public override bool Use()
        {
            Debug.Log("Using Favourite Levels Card!");

            CheckLevelNames();
            if (currentLevelNames == null)
            {
                Debug.LogError("Current level names should be available here! Card: " + this.Card.TranslatedTitle);
                return false;
            }
            // This returns true at once; completion is signalled later by PlayCard through
            // NotifyUsingEnded.
            MapScreenModule.StartCoroutine(PlayCard());
            return true;
        }

        public IEnumerator PlayCard()
        {
            MapLevelBatch lastLevel = MapScreenModule.levelCreator.LastLevel;
            // Clearing finishes before new levels are added, since both work on the same batch.
            yield return MapScreenModule.StartCoroutine(ClearCurrentLevelPawns(lastLevel));
            yield return MapScreenModule.StartCoroutine(CreateNewLevelPawns(lastLevel));
            this.Card.NotifyUsingEnded();
        }

        private IEnumerator CreateNewLevelPawns(MapLevelBatch levelBatch)
        {
            bool addNamedLevels = true;
            try
            {
                // With more than four names, the chooser picks four of them; with four or fewer,
                // every name is added directly. For example, 6 names give 4 chosen levels and 3
                // names give all 3.
                if (currentLevelNames.levelNames.Length > 4)
                {
                    QuateVia.levelchooser.EkapeliAlkuLevelChooser.ForceAutomaticReadingLevel = true;
                    List<QuateVia.levels.GameLevel> levels = QuateVia.game.GameSettings.levelSelection.levelChooser.FindNextPlayLevels(4, MapScreenModule.genericModuleChooser, currentLevelNames.levelNames);
                    levelBatch.AddLevels(levels);
                    addNamedLevels = false;
                    QuateVia.levelchooser.EkapeliAlkuLevelChooser.ForceAutomaticReadingLevel = false;
                }

                // If the batch ends up empty, for instance because the chooser returned nothing,
                // the full named list is added.
                if (levelBatch.levels.Count <= 0)
                {
                    addNamedLevels = true;
                }
            }
            catch (System.Exception e)
            {
                // Any exception while choosing also falls back to the full named list.
                Debug.LogError("Caught exception when choosing levels for favourite card: " + e.ToString());
                addNamedLevels = true;
            }

            if (addNamedLevels)
            {
                List<string> levels = new List<string>(currentLevelNames.levelNames);
                levelBatch.AddLevels(levels);
            }

            // The batch starts fully transparent before the appear cinematics run.
            levelBatch.levels.Alpha = 0f;
            yield return MapScreenModule.StartCoroutine(MapScreenModule.PlayLevelAppearCinematics(levelBatch));
        }

        private IEnumerator ClearCurrentLevelPawns(MapLevelBatch levelBatch)
        {
            for (int i = 0; i < levelBatch.levels.Pawns.Count; i++)
            {
                ParticleSystem effect = Instantiate(disappearingEffectPrefab);
                effect.gameObject.SetActive(false);
                effect.transform.position = levelBatch.levels.Pawns[i].PawnBounds.WorldBounds.center;
                effect.gameObject.SetActive(true);
                effect.Play();
                Destroy(effect.gameObject, 2.5f);
            }
            // This waits for the fade to finish and then one more second before the pawns are
            // cleared.
            yield return MapScreenModule.StartCoroutine(levelBatch.levels.FadeOutAll(1f, true));
            yield return new WaitForSeconds(1f);
            levelBatch.levels.Clear();
        }
    }
}
