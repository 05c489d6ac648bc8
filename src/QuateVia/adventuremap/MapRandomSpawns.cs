using QuateVia.pets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// One inspector entry of spawnables for a type. A non-empty filterName limits the entry to
    /// game settings that list that name.
    /// </summary>
    [Serializable]
    public class RandomSpawnList
    {
        [SerializeField]
        internal string filterName;

        [SerializeField]
        internal List<GameObject> spawnables;

        [SerializeField]
        internal MapRandomNode.RandomNodeSpawnType spawnType = MapRandomNode.RandomNodeSpawnType.Shop;

        [SerializeField]
        [Range(0.001f, 1.0f)]
        internal float probability = 1.0f;
    }

    /// <summary>
    /// Restricts a random node from spawning a certain type of content too often in the level.
    /// </summary>
    [Serializable]
    public class SpawnRequirement
    {
        /// <summary>
        /// Random node type the rule needs to adjust
        /// </summary>
        public MapRandomNode.RandomNodeSpawnType spawnType = 0;
        /// <summary>
        /// If true, the system should use <see cref="minSpawns"/> to determine the minimum amount of content of <see cref="spawnType"/> to spawn in the level. The rest of the spawns will be purely random.
        /// </summary>
        public bool enforceMin = false;
        /// <summary>
        /// The minimum amount of spawns of type <see cref="spawnType"/> if <see cref="enforceMin"/> is true.
        /// </summary>
        public int minSpawns = 0;
        /// <summary>
        /// If true, the system should use <see cref="maxSpawns"/> to determine the maximum amount of content of <see cref="spawnType"/> to spawn in the level. Once the max has been reached, no more content of <see cref="spawnType"/> will spawn in the level.
        /// </summary>
        [Space]
        public bool enforceMax = false;
        /// <summary>
        /// The maximum amount of spawns of type <see cref="spawnType"/> if <see cref="enforceMax"/> is true.
        /// </summary>
        public int maxSpawns = 0;

        public SpawnRequirement() => (spawnType, enforceMin, enforceMax, minSpawns, maxSpawns) =
            (0, false, false, 0, 0);

        public SpawnRequirement(SpawnRequirement r) => (spawnType, enforceMin, enforceMax, minSpawns, maxSpawns) =
            (r.spawnType, r.enforceMin, r.enforceMax, r.minSpawns, r.maxSpawns);
    }

    [CreateAssetMenu(menuName = "Adventure Map/Random Spawnables")]
    public class MapRandomSpawns : ScriptableObject
    {
        public List<RandomSpawnList> spawnableObjects;

        [Space]
        [Tooltip("Spawner that spawns a random \"fluff\" effect when activated. Used to avoid question marks revealing plain levels.")]
        public GameObject fluffSpawnerPrefab;

        /// <summary>
        /// Avoids the boxing that the default comparer does on enum keys.
        /// </summary>
        public struct SpawnTypeComparer : IEqualityComparer<MapRandomNode.RandomNodeSpawnType>
        {
            public bool Equals(MapRandomNode.RandomNodeSpawnType x, MapRandomNode.RandomNodeSpawnType y) => x == y;

            public int GetHashCode(MapRandomNode.RandomNodeSpawnType obj) => (int)obj;
        }

        /// <summary>
        /// Per-type state for the level being spawned: a shuffled bag of prefabs, the current
        /// weight, and where this type has spawned so far.
        /// </summary>
        private class SpawnState
        {
            public List<GameObject> spawnables, spawnQueue;
            public bool CanSpawn { get; set; }
            public int spawnedCount = 0;
            public float SpawnProbability { get; set; }
            public float OriginalSpawnProbability { get; private set; }
            public List<Vector3> spawnedPositions = null;

            public SpawnState(List<GameObject> spawnables, float probability)
            {
                this.spawnables = new List<GameObject>(spawnables);
                spawnQueue = new List<GameObject>(spawnables.Count);
                CanSpawn = spawnables.Count > 0;
                SpawnProbability = probability;
                OriginalSpawnProbability = probability;
                this.spawnedPositions = new List<Vector3>();
                // Shuffling an empty queue has no effect. The first GetNextSpawnable call fills
                // the queue.
                spawnQueue.Shuffle();
            }

            /// <summary>
            /// Each prefab is used once per shuffled round before any repeats. This requires a
            /// non-empty spawnables list.
            /// </summary>
            public GameObject GetNextSpawnable()
            {
                if (spawnQueue.Count <= 0)
                {
                    spawnQueue.AddRange(spawnables);
                    spawnQueue.Shuffle();
                }

                GameObject ret = spawnQueue[spawnQueue.Count - 1];
                spawnQueue.RemoveAt(spawnQueue.Count - 1);
                return ret;
            }
        }

        /// <summary>
        /// All static state is shared across instances and is only valid between BeginSpawning and
        /// EndSpawning.
        /// </summary>
        private static MapRandomNode.RandomNodeSpawnType[] spawnTypeValues;

        // Pre-allocate to make GC a bit easier
        private static List<MapRandomNode.RandomNodeSpawnType> allowedTypeList = null;
        private static Dictionary<MapRandomNode.RandomNodeSpawnType, SpawnState> spawnStates = null;
        private static List<SpawnRequirement> spawnRequirements = null;
        private static Dictionary<MapRandomNode.RandomNodeSpawnType, float> probabilities = null;

        /// <summary>
        /// Called when the player enters an adventure map level. Provides
        /// details of the level and how it should be randomized.
        /// </summary>
        /// <param name="randomSpawns">This object.</param>
        /// <param name="reqs">Specific requests and restrictions for how to randomize this level.</param>
        public static void BeginSpawning(MapRandomSpawns randomSpawns, List<SpawnRequirement> reqs)
        {
            if (spawnTypeValues == null)
            {
                spawnTypeValues = (MapRandomNode.RandomNodeSpawnType[])Enum.GetValues(typeof(MapRandomNode.RandomNodeSpawnType));
            }

            allowedTypeList = new List<MapRandomNode.RandomNodeSpawnType>();
            spawnStates = new Dictionary<MapRandomNode.RandomNodeSpawnType, SpawnState>(new SpawnTypeComparer());

            foreach (var spawnsList in randomSpawns.spawnableObjects)
            {
                if (!string.IsNullOrEmpty(spawnsList.filterName) && !game.GameSettings.adventureMapSettings.allowedRandomSpawns.Contains(spawnsList.filterName))
                    continue;
                
                // A later entry with the same spawnType replaces the earlier one.
                spawnStates[spawnsList.spawnType] = new SpawnState(spawnsList.spawnables, spawnsList.probability);
            }

            spawnRequirements = new List<SpawnRequirement>(reqs.Count);
            foreach (var r in reqs)
            {
                spawnRequirements.Add(new SpawnRequirement(r));

                // If a requirement has a max, but no spawns are allowed, immediately disable the type from spawning.
                if (r.enforceMax && r.maxSpawns <= 0 && spawnStates.TryGetValue(r.spawnType, out SpawnState state))
                    state.CanSpawn = false;
            }

            // Requirements with larger minimums are ordered first when both enforce a minimum.
            spawnRequirements.Sort((a, b) => {
                if (a.enforceMin && b.enforceMin) return -a.minSpawns.CompareTo(b.minSpawns);
                return 0;
            });
            probabilities = new Dictionary<MapRandomNode.RandomNodeSpawnType, float>(new SpawnTypeComparer());
        }

        /// <summary>
        /// Called when you exit a adventure map level after it was randomized
        /// </summary>
        public static void EndSpawning()
        {
            allowedTypeList.Clear();
            allowedTypeList = null;

            spawnStates.Clear();
            spawnStates = null;

            spawnRequirements.Clear();
            spawnRequirements = null;

            probabilities = null;
        }

        /// <summary>
        /// Returns a prefab for the allowed types, or null so the caller can fall back to a level.
        /// Updates spawn counts and requirement state.
        /// </summary>
        internal GameObject ChooseSpawnable(MapRandomNode.RandomNodeSpawnType allowedSpawns, Vector3 spawnPos, GameObject spawner)
        {
            // Logic that should only show pet surprises when the user actually should be able to get them
            if (PlayerPets.CanGivePets(player.PlayerHandler.CurrentPlayer, out int freeSlots))
            {
                int placedAlready = PetState.Instance.TotalPetPlacements;

                // Pet surprises are removed when free slots plus placed pets already reach the
                // total number of pets.
                if (freeSlots + placedAlready >= PlayerPets.Instance.Count)
                {
                    allowedSpawns &= ~MapRandomNode.RandomNodeSpawnType.PetSurprise;
                }
            }
            else
            {
                allowedSpawns &= ~MapRandomNode.RandomNodeSpawnType.PetSurprise;
            }
            // end of pet surprise things

            allowedTypeList.Clear();

            foreach (MapRandomNode.RandomNodeSpawnType val in spawnTypeValues)
            {
                if ((allowedSpawns & val) == val)
                {
                    allowedTypeList.Add(val);
                }
            }

            Log("Allowed types for this random node: " + string.Join(", ", allowedTypeList));

            // A single allowed type skips weight logic and is used directly if it can still spawn,
            // and its max is still counted afterwards.
            bool singleTypeDefined = allowedTypeList.Count == 1;
            if (!singleTypeDefined)
            {
                Log("Disabling blacklisted content");

                // If spawner object is on forbidden lists, remove it from the available spawns
                allowedTypeList.RemoveAll(type => {
                    // Types with no spawn state are dropped, as are types disabled by a max
                    // requirement.
                    if (spawnStates.TryGetValue(type, out SpawnState state))
                    {
                        return !spawnStates[type].CanSpawn;
                    }

                    return true;
                });

                Log("Allowed types for this random node after " + spawnStates.Count + " disallowed types: " + string.Join(", ", allowedTypeList));
            }
            else
            {
                Log("Single type defined; not applying requirements, except for max values, of which none are defined.");
                allowedTypeList.RemoveAll(type => !spawnStates.TryGetValue(type, out SpawnState state) || !state.CanSpawn);
            }

            // If after all filters, there are no allowed types, return null to fall back to default logic.
            if (allowedTypeList.Count <= 0)
            {
                Log("No valid selection; just spawning regular letter.");
                return null;
            }

            MapRandomNode.RandomNodeSpawnType spawnType = singleTypeDefined ? allowedTypeList[0] : MapRandomNode.RandomNodeSpawnType.Shop;

            if (!singleTypeDefined)
            {
                bool hasMinRequirement = spawnRequirements.FindIndex((r) => r.enforceMin && allowedTypeList.Contains(r.spawnType)) >= 0;
                foreach (MapRandomNode.RandomNodeSpawnType type in allowedTypeList)
                {
                    SpawnState thisSpawnState = spawnStates[type];

                    bool hasMinRequirementForThisType = spawnRequirements.FindIndex((r) => r.enforceMin && r.spawnType == type) >= 0;

                    // Minimum requirements are generally met through boosting probability, however.
                    // Requirement state should take precedence over "vicinity slowdown" to avoid the type never spawning at all from never being chosen, like if
                    // the bias setting is relatively high or the probabilities are relatively small..

                    // If the minimum spawn for this type has already been handled..
                    // If the current type is spawned via minimum spawn requirements or any others, but this type is not,
                    // use the covering logic below to slow down all other spawns
                    if (hasMinRequirement && !hasMinRequirementForThisType)
                    {
                        // While any allowed type still needs its minimum, the other types get one
                        // tenth of their weight.
                        thisSpawnState.SpawnProbability *= 0.1f;
                        continue;
                    }
                    
                    // Any other requirement instead boost the probability of those types spawning to +100%.
                    if (hasMinRequirementForThisType)
                    {
                        thisSpawnState.SpawnProbability = 1.0f;
                    }
                    
                    // The distance penalty only applies once this type has spawned somewhere.
                    if (thisSpawnState.spawnedPositions.Count <= 0)
                        continue;

                    // Multiply previous probability against currently closest distance to penalize too close probabilities.
                    float prevDist = float.MaxValue;
                    foreach (Vector3 prevPos in thisSpawnState.spawnedPositions)
                    {
                        var dist = (prevPos - spawnPos).sqrMagnitude;
                        if (dist < prevDist) prevDist = dist;
                    }

                    // Squared distances, so the cutoff is 100 units. For example, at 50 units the
                    // ratio is 2500/10000 = 0.25, and cubed gives 0.0156 times the weight.
                    if (prevDist > 10000) continue;
                    var cubicBias = prevDist / 10000;
                    cubicBias = cubicBias * cubicBias * cubicBias;
                    thisSpawnState.SpawnProbability *= cubicBias;
                }

                // Shop is the fallback if float rounding leaves the random draw above the
                // cumulative sum.
                spawnType = PickRandomType(allowedTypeList, spawnType);

                // Reset probabilities for next spawns
                foreach (MapRandomNode.RandomNodeSpawnType type in allowedTypeList)
                {
                    SpawnState resetSpawnState = spawnStates[type];
                    // The weight changes above last for this one pick only.
                    resetSpawnState.SpawnProbability = resetSpawnState.OriginalSpawnProbability;
                }
            }
            
            SpawnState chosenSpawnState = spawnStates[spawnType];
            GameObject ret = chosenSpawnState.GetNextSpawnable();

            chosenSpawnState.spawnedPositions.Add(spawnPos);

            SpawnRequirement requirement = spawnRequirements.Find((r) => r.spawnType == spawnType);
            chosenSpawnState.spawnedCount++;

            // If individual requirements are met, disable them for the rest of the level, but carry on dynamically
            if (requirement != null)
            {
                if (chosenSpawnState.CanSpawn && requirement.enforceMax)
                {
                    if (chosenSpawnState.spawnedCount >= requirement.maxSpawns)
                    {
                        chosenSpawnState.CanSpawn = false;
                        Log("Cannot spawn more " + spawnType + ", maximum spawns reached");
                    }
                }

                // Once the minimum is reached, enforceMin is cleared on the copy, so the type
                // returns to normal weighting.
                if (requirement.enforceMin)
                {
                    if (chosenSpawnState.spawnedCount >= requirement.minSpawns)
                    {
                        requirement.enforceMin = false;
                        Log(spawnType + " spawn minimum reached");
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Weighted draw. Weights are normalised to sum to 1 and then walked cumulatively against
        /// Random.value.
        /// </summary>
        private static MapRandomNode.RandomNodeSpawnType PickRandomType(List<MapRandomNode.RandomNodeSpawnType> allowedTypes, MapRandomNode.RandomNodeSpawnType defaultType)
        {
            probabilities.Clear();

            Log("Picking random allowed type from: " +
                string.Join(", ", spawnStates.Select((kv) => kv.Key + "(" + kv.Value.SpawnProbability + ")")));

            float totalProbability = 0.0f;
            foreach (MapRandomNode.RandomNodeSpawnType type in allowedTypes)
            {
                totalProbability += spawnStates[type].SpawnProbability;
            }

            foreach (MapRandomNode.RandomNodeSpawnType type in allowedTypes)
            {
                probabilities[type] = spawnStates[type].SpawnProbability / totalProbability;
            }

            float rand = UnityEngine.Random.value;
            var probability = 0.0f;
            foreach (MapRandomNode.RandomNodeSpawnType type in allowedTypeList)
            {
                probability += probabilities[type];
                if (rand <= probability)
                {
                    return type;
                }
            }

            return defaultType;
        }

        private List<GameObject> GetSpawnables(MapRandomNode.RandomNodeSpawnType type)
        {
            foreach (var spawns in spawnableObjects)
            {
                if (spawns.spawnType == type)
                {
                    return spawns.spawnables;
                }
            }

            return null;
        }

        /// <summary>
        /// These attributes drop the calls outside editor and DEBUG builds, including building the
        /// message strings.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        [System.Diagnostics.Conditional("DEBUG")]
        private static void Log(string msg, UnityEngine.Object context = null)
        {
        }
    }
}
