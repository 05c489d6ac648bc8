/*
 * Map card that adds the levels listed in levelIds to the latest level batch on the map screen. On
 * the adventure map, it accepts only one specific prefab ID and hands that card to the adventure
 * level selector. Elsewhere, CanUse and PlayCard both call DoLevelsAlreadyExist, which gathers the
 * current level IDs and counts how many wanted IDs are present. PlayCard then creates a pawn for
 * each missing ID, fades the new pawns in with an effect at each and ends the card's use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adventuremap;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class InstantLevelCardBehaviour : BaseMapCardBehaviour
    {
        public ParticleSystem appearingEffectPrefab;

        public string[] levelIds;

        /// <summary>
        /// Two seconds, the same as the wait at the end of PositionLevelPawn.
        /// </summary>
        public override float AfterUseDelay
        {
            get { return 2.0f; }
        }

        /// <summary>
        /// Null when no MapScreen module is found.
        /// </summary>
        private MapLevelBatch GetLastLevel()
        {
            if (MapScreenModule != null)
            {
                return MapScreenModule.levelCreator.LastLevel;
            }
            return null;
        }

        public override bool CanUse()
        {
            // On the adventure map, only the card with this prefab ID is usable, whatever levels
            // exist.
            if (AdventureMapLevelSelector.HasInstance)
            {
                if(Card.prefabID == 371354957) {
                    return true;
                }

                return false;
            }
            else
            {
                // Elsewhere, the card is refused once every listed level is already present.
                if (DoLevelsAlreadyExist())
                    return false;
            }

            return true;
        }

        public override bool Use()
        {
            // Mirrors CanUse: on the adventure map, any other prefab ID fails without ending the
            // card's use.
            if (AdventureMapLevelSelector.HasInstance)
            {
                if (Card.prefabID == 371354957) {
                    AdventureMapLevelSelector.Instance.UseShopCard (Card);
                    Card.NotifyUsingEnded();
                    return true;
                }
                return false;
            }
            else
            {
                Debug.Log("Using Instant Level Card!");
                return PlayCard();
            }
        }

        /// <summary>
        /// When foundLevel is given, it must be at least as long as levelIds, and the index of each
        /// present ID is marked true. Returns true once the match count reaches levelIds.Length, so
        /// an empty levelIds is always reported as already existing.
        /// </summary>
        private bool DoLevelsAlreadyExist(bool[] foundLevel = null)
        {
            MapLevelBatch recentLevelBatch = GetLastLevel();

            List<string> existingLevelIds = new List<string>();

            if (recentLevelBatch != null)
            {
                foreach (MapPawn pawn in recentLevelBatch.levels.Pawns)
                {
                    existingLevelIds.Add(pawn.name);
                }
            }
            else
            {
                // Without a loaded batch, this falls back to the pawns of the last saved map
                // progress entry; an empty progress list yields no IDs.
                List<MapLevelProgress> levelProgress = PlayerHandler.CurrentPlayer.progress.GetSetting<List<MapLevelProgress>>(ProgressID.mapScreenProgress, new List<MapLevelProgress>());

                if (levelProgress.Count > 0)
                {
                    MapLevelProgress.Pawn[] existingPawns = levelProgress.Last().levelPawns;

                    foreach (MapLevelProgress.Pawn pawn in existingPawns)
                    {
                        existingLevelIds.Add(pawn.id);
                    }
                }
            }

            // Could not find levels.
            int numLevels = 0;

            // Example: wanted {"a","b","c"} and existing {"x","b"} give one match and foundLevel
            // {false,true,false}, so the method returns false and PlayCard creates a and c. The
            // loop stops early once the count reaches the number of wanted IDs.
            for (int i = 0; i < existingLevelIds.Count; i++)
            {
                string levelId = existingLevelIds[i];

                if (levelIds.Contains(levelId))
                {
                    numLevels++;

                    if (foundLevel != null)
                    {
                        for (int k = 0; k < levelIds.Length; k++)
                        {
                            if (levelIds[k].Equals(levelId))
                            {
                                foundLevel[k] = true;
                                break;
                            }
                        }
                    }

                    if (numLevels >= levelIds.Length)
                        break;
                }
            }

            // All wanted levels already exist.
            return numLevels >= levelIds.Length;
        }

        public bool PlayCard()
        {
            // Filled by DoLevelsAlreadyExist, so only missing IDs get pawns.
            bool[] foundLevel = new bool[levelIds.Length];

            if (DoLevelsAlreadyExist(foundLevel))
                return false;

            MapLevelBatch levelBatch = GetLastLevel();

            // Creating pawns needs a loaded batch; the saved-progress fallback used by the check
            // is not enough here.
            if (levelBatch == null)
            {
                Debug.LogError("Couldn't find the levels from the MapScreen module!");
                return false;
            }

            List<MapPawn> newPawns = new List<MapPawn>(levelIds.Length);

            for (int i = 0; i < levelIds.Length; i++)
            {

                // Skips IDs already present on the map.
                if (foundLevel[i])
                    continue;

                string levelId = levelIds[i];

                MapPawn pawn = CreateLevelPawn(levelBatch, levelId);

                if (pawn != null)
                {
                    newPawns.Add(pawn);
                }
                else
                {
                    Debug.LogWarning("Unable to create pawn \"" + levelId + "\"!");
                }
            }

            // The fade-in and effects run only if at least one pawn was created.
            if (newPawns.Count > 0)
            {
                StartCoroutine(PositionLevelPawn(levelBatch, newPawns));
            }

            // Reached only after both early returns are passed; use ends even if every pawn
            // failed, and the return value reports whether at least one was made.
            Card.NotifyUsingEnded();

            return newPawns.Count > 0;
        }

        /// <summary>
        /// AddLevels takes a list; only its first returned pawn is used, or null if it returned
        /// none.
        /// </summary>
        private MapPawn CreateLevelPawn(MapLevelBatch levelBatch, string levelId)
        {
            IList<MapPawn> gotNewPawn = levelBatch.AddLevels(new List<string> { levelId });

            return gotNewPawn.FirstOrDefault();
        }

        /// <summary>
        /// Starts new pawns fully transparent so FadeInOnly brings them in. It spawns an effect at
        /// each pawn's bounds center, destroyed after 2.5 seconds, then waits 2 seconds.
        /// </summary>
        private IEnumerator PositionLevelPawn(MapLevelBatch levelBatch, IList<MapPawn> newPawns)
        {
            foreach (MapPawn pawn in newPawns)
            {
                pawn.Alpha = 0.0f;
            }

            StartCoroutine(levelBatch.levels.FadeInOnly(newPawns));

            foreach (MapPawn pawn in newPawns)
            {
                ParticleSystem particle = Instantiate(appearingEffectPrefab);
                particle.gameObject.SetActive(false);
                particle.transform.position = pawn.PawnBounds.WorldBounds.center;
                particle.gameObject.SetActive(true);
                particle.Play();

                Destroy(particle.gameObject, 2.5f);
            }
            yield return new WaitForSeconds(2.0f);
        }
    }
}
