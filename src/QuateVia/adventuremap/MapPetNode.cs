/*
 * Pet surprise box on the adventure map. Clicking it shows a random localized line, and when the
 * conversation ends the box opens with its animation, sounds and particles. It then gives the
 * player a pet they do not yet own, chosen at random with cheaper pets more likely. The node
 * registers with PetState for its lifetime and saves whether it was opened and which pet prefab it
 * gave. On start a box is shown as already opened if it was saved that way or if the player cannot
 * receive pets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.game;
using QuateVia.player;
using QuateVia.pets;
using UnityEngine;
using Localization;

#pragma warning disable 649

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapPetNode : MapNodeState, IPathBlockingObject
    {
        [Header("Pet Surprise Box Node")]
        [SerializeField]
        private ParticleSystem openingParticles;

        [SerializeField]
        private List<AudioSource> openingSounds;

        [Header("Fluff")]
        [SerializeField]
        private GameObject fluff;

        private Animator animator;
        /// <summary>
        /// Prefab ID of the pet handed out by this box. It is only written to saves when the box is
        /// opened.
        /// </summary>
        private int givenPetID = 0;
        /// <summary>
        /// Cleared for three seconds after the box opens, so clicks during the opening effects are
        /// ignored.
        /// </summary>
        private bool canClick = false;

        public bool IsOpened { get; private set; }

        public override NodeType Type
        {
            get
            {
                return NodeType.PetSurpriseNode;
            }
        }

        void Awake()
        {
            PetState.Instance.RegisterPetNode(this);
            animator = GetComponentInChildren<Animator>();
            canClick = true;
        }

        void Start()
        {
            HandleAlreadyOpened();
        }

        void OnDestroy()
        {
            if (PetState.HasInstance)
                PetState.Instance.UnregisterPetNode(this);
        }

        /// <summary>
        /// Picks one line at random from a multi-line text in the Quests table and turns &lt;br&gt;
        /// into line breaks. For example, the text "A\nB" gives "A" or "B".
        /// </summary>
        private static string GetRandomText(string key)
        {
            var dict = Language.Get(key, "Quests");
            var text = dict.Split('\n');
            return text[UnityEngine.Random.Range(0, text.Length)].Replace("<br>", "\n");
        }

        public void OpenBox()
        {
            if (!canClick)
                return;
            if (IsOpened)
            {
                QuestState.DisplayQuestText(GetRandomText("pets_GiftBoxAlreadyOpen"), null, gameObject);
                return;
            }
            else
            {
                int cardAmount = 0;
                // Without a player or progress the count stays 0, which selects the first-pet
                // line.
                if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
                {
                    PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
                    PlayerInventory inventory = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
                    cardAmount = inventory.GetCardsOfCategory(CardCategory.PETS).Count;
                }

                // Both texts pass OnConversationEnd along, which opens the box and hands out the
                // pet.
                if (cardAmount <= 0)
                {
                    // Present your first pet
                    QuestState.DisplayQuestText(GetRandomText("pets_FirstGiftBoxFound"), null, gameObject, OnConversationEnd);
                }
                else
                {
                    // display chat and then give pet
                    QuestState.DisplayQuestText(GetRandomText("pets_GiftBoxFound"), null, gameObject, OnConversationEnd);
                }
            }
        }

        void OnConversationEnd()
        {
            ShowFluff(false);
            // The box counts as opened before the pet checks below, so an early return still
            // leaves it opened and saved that way.
            IsOpened = true;
            animator.SetTrigger("Open");
            canClick = false;
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                canClick = true;
            }, 3f);
            if (openingSounds != null)
            {
                for (int i = 0; i < openingSounds.Count; ++i)
                {
                    // Sounds start 0.2 s apart: the first at 0.8 s, the second at 1.0 s, the third
                    // at 1.2 s.
                    openingSounds[i].PlayDelayed(0.8f + i * 0.2f);
                }
            }
            if (openingParticles != null)
            {
                openingParticles.Play();
            }

            if (AdventureMapLevelSelector.HasInstance)
            {
                // A pet is given only when the PETS bit is set in the available card categories
                // and pet assets exist.
                if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0)
                {
                    UnityEngine.Debug.LogError("Pets are not enabled in this game! (PETS card category)");
                    return;
                }

                if (PlayerPets.Instance.Count <= 0)
                {
                    UnityEngine.Debug.LogError("No pet assets available!");
                    return;
                }

                CardInfo newPet;
                if (GiveRandomPet(out newPet))
                {
                    UnityEngine.Debug.Log("<color=lime>GOT A NEW PET!\n" + newPet + "</color>");
                    givenPetID = newPet.prefabID;
                    // A missing pet card is logged and only skips the banner, because the pet has
                    // already been added to the inventory.
                    try
                    {
                        Card card = CardsMap.Instance.GetCard(newPet);
                        PetBannerPopup.Open(1.9f, card.GetPictureOrOverride(),
                            PetState.Instance.UsedPetPlacements,
                            PetState.Instance.TotalPetPlacements);
                    }
                    catch (Exception exc)
                    {
                        UnityEngine.Debug.LogError("Didn't find pet card for " + newPet);
                        UnityEngine.Debug.LogException(exc);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("Could not give a new pet");
                }
            }
            else
            {
                // Without a level selector no pet is given, and the banner opens with no picture.
                PetBannerPopup.Open(1.9f, null,
                            PetState.Instance.UsedPetPlacements,
                            PetState.Instance.TotalPetPlacements);
            }
        }

        void ShowFluff(bool enabled)
        {
            fluff.SetActive(enabled);
        }

        /// <summary>
        /// Returns false when the player owns at least as many pet cards as there are pet assets,
        /// or when no unowned pet card remains. On success the chosen card is added to the
        /// inventory and saved, and newPet holds it.
        /// </summary>
        static bool GiveRandomPet(out CardInfo newPet)
        {
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            PlayerInventory inventory = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());

            List<CardInfo> ownedPetCards = inventory.GetCardsOfCategory(CardCategory.PETS);
            newPet = CardInfo.defaultCard;
            if (ownedPetCards.Count >= PlayerPets.Instance.Count)
            {
                Debug.LogError("Can't give a new pet, player already has " + ownedPetCards.Count  + " and we have " + PlayerPets.Instance.Count + " pet prefabs!");
                return false;
            }

            //get all pet-category cards that don't exist in player inventory
            List<CardInfo> petCards = null;
            CardsMap.Instance.GetFilteredCardInfoList(ref petCards); //all cards
            petCards.RemoveAll(card => card.cardCategory != CardCategory.PETS); //only pets
            petCards.RemoveAll(card => ownedPetCards.FindIndex(c => c.prefabID == card.prefabID) >= 0);
            if (petCards.Count <= 0)
            {
                Debug.LogError("Should have pets to give here, but don't!");
                return false;
            }

            float[] distribution = new float[petCards.Count];
            int maxPetPrice = 0;
            foreach (var petCard in petCards)
            {
                if(petCard.price > maxPetPrice)
                {
                    maxPetPrice = petCard.price;
                }
            }
            UnityEngine.MonoBehaviour.print("Max price is " + maxPetPrice);

            float maxDistributionValue = 0;
            for (int i = 0; i < distribution.Length; i++)
            {
                // Each weight is 1.1 minus the price's share of the highest price, so the priciest
                // pet keeps 0.1. Prices 100 and 50 give 0.1 and 0.6, normalized to about 0.14 and
                // 0.86. If every price is 0, all weights are 1.
                distribution[i] = maxPetPrice > 0 ? 1.1f - (float)petCards[i].price / maxPetPrice : 1f;
                maxDistributionValue += distribution[i];
            }
            for (int i = 0; i < distribution.Length; i++)
            {
                distribution[i] /= maxDistributionValue;
            }

            //select pet card by random
            float val = UnityEngine.Random.value;
            maxDistributionValue = 0;
            // Walks the cumulative weights until they reach the random value in 0..1. With the
            // weights above, a value of 0.5 passes 0.14 and picks the second card.
            for (int i = 0; i < petCards.Count; ++i)
            {
                maxDistributionValue += distribution[i];
                if (val <= maxDistributionValue)
                {
                    newPet = petCards[i];
                    inventory.AddCard(newPet);
                    progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
                    return true;
                }
            }

            return false;
        }

        #region Save/Load

        public override bool PostponeLevelCreation() { return IsOpened; }

        public void UnblockPath()
        {
        
        }

        public bool BlocksPathUntilActivated()
        {
            return false;
        }

        public override byte[] SerializeBytes()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // The layout is version byte 0, the opened flag, then the given pet ID only
                    // when opened. DeserializeBytes skips the version byte and reads the ID under
                    // the same condition.
                    writer.Write((byte)0);
                    writer.Write(IsOpened);
                    if (IsOpened)
                    {
                        writer.Write(givenPetID);
                    }
                }
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Reset first so an unopened save leaves no pet ID from earlier.
            givenPetID = 0;
            using (var stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadByte();
                    IsOpened = reader.ReadBoolean();

                    if (IsOpened)
                    {
                        givenPetID = reader.ReadInt32();
                    }
                }
            }

        }

        void HandleAlreadyOpened()
        {
            int unused;
            // A box the player can no longer get a pet from is treated as opened. It shows the
            // opened state, and clicking it only shows the already-open text.
            if(!IsOpened && !PlayerPets.CanGivePets(PlayerHandler.CurrentPlayer, out unused)) {
                IsOpened = true;
            }

            if (IsOpened)
            {
                animator.SetTrigger("AlreadyOpened");
            }
            ShowFluff(!IsOpened);
        }
        #endregion
    }
}
