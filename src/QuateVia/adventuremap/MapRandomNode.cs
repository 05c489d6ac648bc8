/*
 * Places a random piece of content on a map node and reveals it later. Spawn narrows the node's
 * allowed type mask, and DoSpawn asks MapRandomSpawns.ChooseSpawnable for a prefab, falling back
 * to the map's level node prefab when nothing fits. The spawned object is dropped onto terrain,
 * parented under the map, and stamped with this node's ID through SpawnableNode. It stays hidden
 * until OnActivate shows it and hides this node. Activated, spawnedObjectID and delayToActivate
 * are saved, so after loading, the spawned object is found again by ID and a pending delayed
 * activation keeps counting down in Update.
 */
using QuateVia.adventuremap.serialization;
using System;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapRandomNode : MapNodeState, IPathBlockingObject
    {
        /// <summary>
        /// Each member is its own bit, so the values combine into the allowed mask tested with
        /// &amp; and cleared with &amp;= ~.
        /// </summary>
        [Flags]
        public enum RandomNodeSpawnType
        {
            Shop = 1,
            StickerBook = 2,
            Chest = 8,
            GoldCollectible = 16,
            HideAndSeek = 32,
            Fluff = 64,
            PetSurprise = 128
        }

        [Header("Random node")]
        [BitMask]
        [Tooltip("Types of dynamic nodes that can spawn here. Levels can always spawn.")]
        public RandomNodeSpawnType allowedSpawnableNodes = ~(RandomNodeSpawnType)0;

        [Tooltip("When activating other nodes (such as clearing levels) within this distance from this random node, it is also auto-activated.")]
        public float autoActivationDistance = 10.0f;

        [SerializeField]
        [Tooltip("If true, the thing spawned here is visible (revealed) without user interaction. Useful for \"dead end\" random nodes, so the player can see what's waiting at the end of the path.")]
        private bool alwaysVisibleAfterSpawning = false;

        public override NodeType Type => NodeType.RandomNode;

        public bool Activated { get; internal set; }

        /// <summary>
        /// Zero means no spawned object is recorded; OnActivate only searches by ID when this is
        /// non-zero.
        /// </summary>
        private int spawnedObjectID = 0;
        private GameObject spawnedObject;

        /// <summary>
        /// Seconds left before Update calls OnActivate; a value of zero or below means no
        /// activation is pending.
        /// </summary>
        private float delayToActivate = 0.0f;

        /// <summary>
        /// Any exception in the steps below is caught at the end, which logs it and disables this
        /// node.
        /// </summary>
        internal void Spawn(MapRandomSpawns randomSpawns, AdventureMap map)
        {
            try
            {
                bool questTrigger = GetComponent<QuestTrigger>() != null;
                RandomNodeSpawnType allowedTypes = allowedSpawnableNodes;
                // Nodes that carry a QuestTrigger cannot spawn hide-and-seek, gold collectibles or
                // pet surprises.
                if (questTrigger)
                {
                    allowedTypes &= ~RandomNodeSpawnType.HideAndSeek;
                    allowedTypes &= ~RandomNodeSpawnType.GoldCollectible;
                    allowedTypes &= ~RandomNodeSpawnType.PetSurprise;
                }
                // A NotImplementedException from the reading check is swallowed, and the mask then
                // stays as computed above.
                try
                {
                    if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null)
                    {
                        // HideAndSeek is only kept when the chooser reports that Words content can
                        // be read.
                        bool lettersAvailableAlready = game.GameSettings.levelSelection.levelChooser.CanRead(adaptation.ContentType.Words);
                        if (!lettersAvailableAlready)
                            allowedTypes &= ~RandomNodeSpawnType.HideAndSeek;
                    }
                }
                catch (NotImplementedException) { }

                // Level spawns are allowed only without a QuestTrigger, so the path where DoSpawn
                // returns true with no object only happens on quest nodes.
                bool useLevelFallback = DoSpawn(this.gameObject, out spawnedObject, allowedTypes, randomSpawns, map, !questTrigger);
                if (spawnedObject != null)
                {
                    // The ID is stored so that OnActivate and BlocksPathUntilActivated can find
                    // the object again after a save and load.
                    spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;
                }

                if (!useLevelFallback)
                {
                    bool showImmediately = alwaysVisibleAfterSpawning;
                    if (!alwaysVisibleAfterSpawning)
                    {
                        var spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
                        if (spawnable != null)
                        {
                            showImmediately = spawnable.IsVisibleAfterSpawning();
                        }
                    }
                    else
                    {
                        int ourID = GetComponent<IdentifiableMapObject>().mapObjectID;
                        // A node with this flag must be a dead end; with two or more paths it logs
                        // an error and stays hidden instead.
                        if (map.PathManager.CountAllPathsForNode(ourID) > 1)
                        {
                            Debug.LogError("Random node " + gameObject.name + " has several path connections while having \"Always visible after spawning\" set! That setting is intended for dead-ends only, where only one path connects to the node.", this.gameObject);
                            showImmediately = false;
                        }

                    }

                    if (showImmediately)
                    {
                        OnActivate();
                    }
                    else
                    {
                        // Hidden content waits for OnActivate to reveal it.
                        spawnedObject.SetActive(false);
                    }
                }
                else
                {
                    // Without a quest trigger, the fallback level is revealed at once, because
                    // DoSpawn placed it. A quest node got no object, so it spawns the fluff prefab
                    // hidden at the node's own position, skipping the terrain snap.
                    if(GetComponent<QuestTrigger>() == null)
                    {
                        OnActivate();
                    } else
                    {
                        InstantiateSpawn(this.gameObject, transform.position, out spawnedObject, map.randomSpawnables.fluffSpawnerPrefab, map);
                        spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;
                        spawnedObject.SetActive(false);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to spawn random node " + this.gameObject + "!: " + e);
                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true when the level fallback was used, whether or not anything was placed;
        /// spawnedObject is null only when level spawns were disallowed.
        /// </summary>
        internal static bool DoSpawn(GameObject spawner, out GameObject spawnedObject, RandomNodeSpawnType allowedSpawnableNodes, MapRandomSpawns randomSpawns, AdventureMap map, bool allowLevelSpawns)
        {
            Vector3 basePos = spawner.transform.position;

            bool useLevelFallback = false;

            GameObject spawnPrefab = randomSpawns.ChooseSpawnable(allowedSpawnableNodes, basePos, spawner);
            if (spawnPrefab == null)
            {
                // If we didn't find anything, fall back to placing a level
                spawnPrefab = map.levelNodePrefab;
                useLevelFallback = true;

                if (!allowLevelSpawns)
                {
                    spawnedObject = null;
                    return true;
                }
            }

            // The ray starts 5 units above the spawner and reaches 50 units down on the Terrain
            // layer. For example, a node at y=2 over ground at y=0 gets y=0 plus any
            // PlaceOnTerrain offset. On a miss, the spawner's own position is kept.
            if (Physics.Raycast(basePos + new Vector3(0.0f, 5.0f, 0.0f), Vector3.down, out var hit, 50.0f, 1 << LayerMask.NameToLayer("Terrain")))
            {
                basePos = hit.point;
                var placeables = spawnPrefab.GetComponent<PlaceOnTerrain>();
                if (placeables != null)
                    basePos += placeables.offset;
            }
            
            InstantiateSpawn(spawner, basePos, out spawnedObject, spawnPrefab, map);
            return useLevelFallback;
        }

        private static void InstantiateSpawn(GameObject spawner, Vector3 spawnPos, out GameObject spawnedObject, GameObject spawnPrefab, AdventureMap map)
        {
            spawnedObject = DynamicMapObject.InstantiatePrefab(spawnPrefab, map);
            // Parenting with worldPositionStays false and then setting the world position ensures
            // the object ends exactly at spawnPos.
            spawnedObject.transform.SetParent(map.levelNodesHolder.transform, false);
            spawnedObject.transform.position = spawnPos;

            SpawnableNode spawnable = spawnedObject.GetComponent<SpawnableNode>();
            if (spawnable == null)
            {
                Debug.LogError("Prefabs spawned by RandomNode need to have SpawnableNode-component!", spawnPrefab);
                return;
            }

            // Without a SpawnableNode, the object stays in the scene but records no link back to
            // this spawner.
            spawnable.SpawnerObjectID = spawner.GetComponent<IdentifiableMapObject>().mapObjectID;
        }

        public void ActivateDelayed(float delay)
        {
            delayToActivate = delay;
        }

        /// <summary>
        /// Repeat calls return early once Activated is set, so the reveal happens at most once.
        /// </summary>
        public override void OnActivate()
        {
            if (Activated)
            {
                return;
            }

            if (spawnedObject == null && spawnedObjectID != 0)
            {
                FindSpawnedObject();
            }

            QuestTrigger qr = GetComponent<QuestTrigger>();
            // When the quest trigger handles activation, this node is hidden and marked activated
            // without showing the spawned object.
            if(qr!=null && qr.OnActivate())
            {
                // skip random node activation if we are part of a quest, don't show any fluff as well.
                Debug.Log(" QUEST trigger activated, skipping random node activation..", gameObject);
                gameObject.SetActive(false);
                Activated = true;
                return;
            }


            // If the lookup by ID failed, Activated stays false, so a later call can try again.
            if (spawnedObject == null)
            {
                Debug.LogError("Couldn't find spawned object, cannot activate! Spawn ID: " + spawnedObjectID);
                return;
            }

            spawnedObject.SetActive(true);
            gameObject.SetActive(false);
            Activated = true;

            var spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
            if (spawnable != null)
            {
                spawnable.OnSpawnedNodeReveal();
            }
        }

        /// <summary>
        /// Quest blocking comes first. After that, the path opens only once the node is activated
        /// or has a delay pending, and its spawned object implements IPathBlockingObject and
        /// reports no block; every other case blocks.
        /// </summary>
        public bool BlocksPathUntilActivated()
        {
            QuestTrigger qr = GetComponent<QuestTrigger>();
            if (qr != null && qr.IsQuestTriggerBlockingPath())
                return true;

            if (Activated || delayToActivate > 0.0f)
            {
                if (FindSpawnedObject() != null)
                {
                    IPathBlockingObject obj = spawnedObject.GetComponent<IPathBlockingObject>();
                    if (obj != null)
                    {
                        if (!obj.BlocksPathUntilActivated())
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Looks the ID up on the parent map and keeps the current reference if nothing is found,
        /// so the result can still be null.
        /// </summary>
        private GameObject FindSpawnedObject()
        {
            SaveableMapObject saveable = GetComponent<SaveableMapObject>();
            IdentifiableMapObject idMapObj = saveable.ParentMap.FindMapObjectByID(spawnedObjectID);
            if (idMapObj != null)
                spawnedObject = idMapObj.gameObject;
            return spawnedObject;
        }

        public void UnblockPath()
        {
        }

        /// <summary>
        /// The layout is one byte for Activated, four for the ID and four for the delay: nine bytes
        /// in total.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(Activated);
                bw.Write(spawnedObjectID);
                bw.Write(delayToActivate);

                return ms.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            using (var br = new BinaryReader(ms))
            {
                Activated = br.ReadBoolean();
                spawnedObjectID = br.ReadInt32();

                // The following need newer save data with delayToActivate
                delayToActivate = 0.0f;
                // Older five-byte saves end after the ID, so the delay is read only when bytes
                // remain, and is zero otherwise.
                if (ms.Position < ms.Length)
                {
                    delayToActivate = br.ReadSingle();
                }
            }
        }

        /// <summary>
        /// For example, a 0.5 second delay at 60 frames per second reaches zero after about 30
        /// frames and activates once; the value then stays at or below zero, so it does not fire
        /// again.
        /// </summary>
        private void Update()
        {
            if (delayToActivate > 0.0f)
            {
                delayToActivate -= Time.deltaTime;
                if (delayToActivate <= 0.0f)
                    OnActivate();
            }
        }
    }
}
