/*
 * Shows a banner announcing a found pet, with a found/total counter. A static _instance, set in
 * Awake and cleared in OnDestroy, lets Open work without a reference. When no instance exists,
 * Open loads the prefab asynchronously, instantiates and deactivates it, and then fills and opens
 * the instance that its Awake registered. Closing adds 2000 points and refreshes the avatar
 * buttons. OpenPetsInventory closes the banner and, half a second later, opens the pets tab of the
 * map inventory if a map selector exists.
 */
using QuateVia.adventuremap;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.adventuremap
{
	public class PetBannerPopup : AnimatedBannerPopup {

		[Header("Pet banner")]
		[SerializeField] private Image petButtonImage = default;
		[SerializeField] private TMP_Text detailsText = default;

		private static PetBannerPopup _instance = null;

		protected override void Awake()
		{
			base.Awake();
			_instance = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_instance = null;
		}


		public static void Open(float bannerDelay, Sprite petSprite, int foundPets, int totalPets)
		{
			if(_instance == null)
			{
				var prefabRequest = Resources.LoadAsync<GameObject>("PetBannerPopup");
				prefabRequest.completed += (prefab) => 
				{
					var go = Instantiate(((ResourceRequest)prefab).asset as GameObject);
					// _instance is checked after Instantiate because the new copy's Awake is what
					// registers it.
					if (go == null || _instance == null) {
						Debug.LogError("Failed to load pet banner!");
						return;
					}
					go.SetActive(false);
					
					_instance.OpenInternal(bannerDelay, petSprite, foundPets, totalPets);
				};
			}
			else
			{
				_instance.OpenInternal(bannerDelay, petSprite, foundPets, totalPets);
			}
		}

		private void OpenInternal(float bannerDelay, Sprite petSprite, int foundPets, int totalPets)
		{
			petButtonImage.sprite = petSprite;
			detailsText.text = String.Format(Language.Get("pets_FoundPetsCounter", "Quests"), foundPets, totalPets);
			Open(bannerDelay);
		}

		public void OpenPetsInventory()
		{
			Close();

			if (AdventureMapLevelSelector.HasInstance)
			{
				EventScheduler.Instance.ScheduleEvent(() => {
					AdventureMapLevelSelector.Instance.inventoryActivator.OpenInventory(BaseInventory.InventoryTab.Pets);
				}, 0.5f);
			}
		}

		public override void Close()
		{
			PointsCounter.Increase(2000);
			AvatarButtonManager.UpdateButtonsAvailability();
			base.Close();
		}
	}
}
