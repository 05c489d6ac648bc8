/*
 * Shows the current player's pet at this spawn point. ActivatePet runs on Start and can also be
 * called from the context menu. When the player has no pet, or the pet cannot be spawned here, the
 * spawner hides itself if deactivateWhenNoPet is set. Otherwise it instantiates the pet asset's
 * prefab as a child and replaces any pet it spawned before. The ID of the spawned asset is
 * remembered, so a repeated call for the same pet does nothing.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.pets
{
    public class PetSpawner : MonoBehaviour
    {
        int currentPetAssetID;
        GameObject currentPetObj;
        [SerializeField] bool deactivateWhenNoPet = true;
        [SerializeField] bool applyPetOffset = true;
        [Tooltip("If false, the pets marked as large pets cannot spawn here. Use when space is limited around spawn point.")]
        [SerializeField] bool allowLargePets = true;

        void Start()
        {
            ActivatePet();
        }

        [ContextMenu("Activate pet")]
        public void ActivatePet() {

            int assetID = PlayerPets.CurrentPlayerPetAssetID;

            // An asset ID of 0 means no pet is selected or pet cards are unavailable.
            if (assetID == 0)
            {
                if (deactivateWhenNoPet)
                {
                    gameObject.SetActive(false);
                }
                return;
            }

            // The spawner is reactivated before the same-ID check, so a pet that was hidden
            // earlier shows again.
            gameObject.SetActive(true);

            if (currentPetAssetID == assetID)
            {
                return;
            }

            GameObject go = null;
            PetAsset petAsset = PlayerPets.Instance.GetPetAsset(assetID);

            if (petAsset != null && petAsset.inventoryPetPrefab != null)
            {
                // A large pet at a spawner that does not allow them leaves go null and takes the
                // failure path below.
                if (allowLargePets == false && petAsset.isLargePet)
                {
                    // Skip to fail
                }
                else
                {
                    go = Instantiate(petAsset.inventoryPetPrefab, transform);
                    if (go != null)
                    {
                        // The pet and all its children take the spawner's layer.
                        go.SetLayerRecursively(gameObject.layer);
                        if (applyPetOffset)
                        {
                            go.transform.localPosition = petAsset.stationaryOffset;
                        }
                        // Scale is doubled after placement, for example a prefab scale of 1
                        // becomes 2.
                        go.transform.localScale *= 2;

                        // The old pet is destroyed only once the new one exists, so a failed spawn
                        // keeps the previous pet.
                        if (currentPetObj != null)
                        {
                            Destroy(currentPetObj);
                        }

                        currentPetObj = go;
                        currentPetAssetID = assetID;
                    }
                }
            }

            // Fail if no prefab was instantiated
            if (go == null && deactivateWhenNoPet)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
