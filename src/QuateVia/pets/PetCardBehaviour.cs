/*
 * Card that toggles the player's current pet. CanUse needs a current player with progress and the
 * PETS category enabled in the card settings. Use compares the stored pet ID with this card's
 * prefab ID. A match clears both pet settings to 0; otherwise, it stores the card's prefab ID and
 * its pet asset ID. Both writes are marked as not triggering a server save, and the card is
 * permanent.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.player;

namespace QuateVia.pets
{
    public class PetCardBehaviour : BaseCardBehaviour
    {
        [Tooltip("Pet asset prefab in GameSpecific/Resources/PetAssets")]
        public PetAssetField petAsset;

        public override bool CanUse()
        {
            if (PlayerHandler.CurrentPlayer == null || PlayerHandler.CurrentPlayer.progress == null)
                return false;

            // availableCardCategories is used as a bit mask; if the PETS flag is not set, the AND
            // gives 0 and the card is refused.
            if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0)
                return false;

            return true;
        }

        public override bool Use()
        {
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;

            // Defaults to 0 when nothing is stored; 0 is also the value written to clear the pet.
            int currentPetId = progress.GetSetting<int>(ProgressID.PlayerCurrentPetID, 0);

            // remove pet
            if(currentPetId == Card.prefabID)
            {
                // Using the card of the current pet again removes that pet.
                progress.SetSetting(ProgressID.PlayerCurrentPetID, 0, DataChangeImportance.DoesNotTriggerSaveToServer);
                progress.SetSetting(ProgressID.PlayerCurrentPetAssetID, 0, DataChangeImportance.DoesNotTriggerSaveToServer);
            }
            // set new pet
            else
            {
                progress.SetSetting(ProgressID.PlayerCurrentPetID, Card.prefabID, DataChangeImportance.DoesNotTriggerSaveToServer);
                progress.SetSetting(ProgressID.PlayerCurrentPetAssetID, petAsset.PetAssetID, DataChangeImportance.DoesNotTriggerSaveToServer);
            }

            return true;
        }

        public override CardPermanentType GetPermanentType()
        {
            return CardPermanentType.PERMANENT;
        }

        public override CardCategory GetCategory()
        {
            return CardCategory.PETS;
        }
    }
}
