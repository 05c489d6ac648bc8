using QuateVia.game;
using QuateVia.pets;
using QuateVia.player;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.pets {
    /// <summary>
    /// Maps pet asset IDs to pet prefabs, loaded from the map file named by MAP_FILE_PATH. It also
    /// reads the player's current pet from saved progress.
    /// </summary>
    public class PlayerPets : PrefabsMap
    {
        public const string PETS_FOLDER = "Resources/PetAssets/";
        public const string PETS_ASSET_PATH = "Assets/GameSpecific/Resources/PetAssets/";
        public const string GAMESPECIFIC_RESOURCES_PATH = "Assets/GameSpecific/Resources/";
        public const string MAP_FILE_PATH = "Assets/shared/Pets/Resources/PetAssetsMap.txt";

        /// <summary>
        /// The instance of the PlayerPets object to use.
        /// </summary>
        private static PlayerPets _instance;


        /// <summary>
        /// Returns 0 when pet cards are not enabled or there is no player or progress, so 0 means
        /// no pet.
        /// </summary>
        public static int CurrentPlayerPetID
        {
            get
            {
                if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0x0)
                {
                    return 0;
                }
                if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
                {
                    return PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.PlayerCurrentPetID, 0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Same rules as CurrentPlayerPetID, but reads the asset ID, which PetSpawner uses to pick
        /// the prefab.
        /// </summary>
        public static int CurrentPlayerPetAssetID
        {
            get
            {
                if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0x0)
                {
                    return 0;
                }
                if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
                {
                    return PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.PlayerCurrentPetAssetID, 0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns true if player can receive pets (all not owned)
        /// </summary>
        public static bool CanGivePets(Player player, out int ownedPetCardsCount)
        {
            // Set to 0 first so the out value is defined on every early return.
            ownedPetCardsCount = 0;
            if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0x0)
            {
                return false;
            }
            if (player == null || player.progress == null)
            {
                // With no player or progress to check, the player is treated as owning no pets and
                // able to receive them.
                return true;
            }
            PlayerProgress progress = player.progress;
            PlayerInventory pi = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
            List<CardInfo> cardsOfCategory = pi.GetCardsOfCategory(CardCategory.PETS);
            ownedPetCardsCount = cardsOfCategory.Count;
            // True while the player owns fewer pet cards than there are entries in the pet
            // mapping.
            return cardsOfCategory.Count < PlayerPets.Instance.Count;
        }

        /// <summary>
        /// Attempt to force mapping instantiation if the shared content hasn't yet been loaded. This is done before the pet hatch process, because the hatching causes asset loading which may change the PetAssetMapping file content
        /// </summary>
        public static void ForceInit()
        {
            if (_instance == null)
            {
                CreateInstance();
            }
        }

        /// <summary>
        /// Creates a new instance of the object from the map file.
        /// </summary>
        private static void CreateInstance()
        {
            _instance = new PlayerPets();
            // Only the file name without folder or extension is passed, for example
            // "PetAssetsMap".
            _instance.Initialize(Path.GetFileNameWithoutExtension(MAP_FILE_PATH));
        }

        /// <summary>
        /// Returns the instance of this object.
        /// </summary>
        public static PlayerPets Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the pet asset component for given resource ID.
        /// </summary>
        public PetAsset GetPetAsset(int petAssetID)
        {
            // The key check comes first so an unknown ID returns null rather than going through
            // GetPrefab.
            if (this.prefabsMap.ContainsKey(petAssetID))
            {
                GameObject go = GetPrefab(petAssetID);
                if (go != null)
                {
                    return go.GetComponent<PetAsset>();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true if the given ID exists in the current mapping.
        /// </summary>
        public static bool CheckIDExists(int id)
        {
            return Instance.IDExists(id);
        }

        /// <summary>
        /// Returns the resource ID for the prefab with the given asset path (null asset path or no match -> -1)
        /// </summary>
        public static int FindResourceID(string assetPath)
        {
            return Instance.FindResID(assetPath);
        }
    }
}
