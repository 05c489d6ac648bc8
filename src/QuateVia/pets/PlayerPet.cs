/*
 * Saveable pet that stores its pet card ID. When the scene starts, the pet follows the avatar if
 * its card is the player's current pet. The save data is a one-byte version followed by the ID as
 * a 32-bit integer, five bytes in total.
 */
using System.Collections;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.pets {
	public class PlayerPet : SaveableScript {
		public int PetCardID { get; set; }

		public static PlayerPet Instance { get; private set; }
		
		public static bool HasInstance {
			get { return Instance != null; }
		}

		[SerializeField]
		private BasePetBehaviour petBehaviour;

		private void Awake() {
			Instance = this;
		}

		/// <summary>
		/// Waits one frame for the save to load, as noted below, before comparing the loaded card
		/// ID with the current pet ID.
		/// </summary>
		IEnumerator Start() {
			//wait for save to be loaded
			yield return null;

			if (PlayerPets.CurrentPlayerPetID == PetCardID && petBehaviour != null) {
				petBehaviour.FollowAvatar();
			}
		}
		
		void OnDestroy() {
			if (Instance == this) {
				Instance = null;
			}
		}

		public override byte[] SerializeBytes() {
			using (MemoryStream ms = new MemoryStream()) {
				using (BinaryWriter bw = new BinaryWriter(ms)) {
					bw.Write((byte) 0); //version
					bw.Write(PetCardID);
				}

				return ms.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes) {
			using (MemoryStream ms = new MemoryStream(bytes)) {
				using (BinaryReader br = new BinaryReader(ms)) {
					// The version byte must be read so the stream is positioned at the ID.
					byte version = br.ReadByte();
					PetCardID = br.ReadInt32();
				}
			}
		}
	}
}
