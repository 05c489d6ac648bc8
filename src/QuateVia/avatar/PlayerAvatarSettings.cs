using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using QuateVia;
using QuateVia.files;
using QuateVia.player;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.avatar
{
	/// <summary>
	/// Player avatar settings.
  /// For the avatar creator scene, this class should be given a temporary ID
	/// </summary>
	[Serializable()]
	public class PlayerAvatarSettings : ChangeablePlayerData, IAvatarCustomization
	{
		public const short VERSION = 2;
		public const string FILE_NAME = "avatarsettings.proto";

		/// <summary>
		/// Guards reads and writes of the save file across every instance, so a load never sees a
		/// half-written file from a concurrent save.
		/// </summary>
		static object avatarFileLock = new object();
		ProtoAvatarSettings protoData = new ProtoAvatarSettings ();

		public PlayerAvatarSettings()
		{}

		public PlayerAvatarSettings(long playerID, Gender gender = Gender.boy)
		{
			protoData.playerID = playerID;
			protoData.gender = (byte)gender;
		}

        #region properties
        override public long PlayerID
        {
            get
            {
                return protoData.playerID;
            }
            set
            {
                // Only the ID is written here; no change notification is raised, so a new ID alone
                // does not mark the data for saving.
                if (value != protoData.playerID) {
										lock (protoData) {
										protoData.playerID = value;
									}
                }
            }
        }

		public Gender Gender
		{
			get{ return (Gender)protoData.gender;}
			set{
				byte newGender = (byte)value;
				// Setting the same gender again raises no events, so listeners only react to real
				// changes.
				if (newGender != protoData.gender) {
					protoData.gender = newGender;
					Changed (DataChangeImportance.Normal);
					CallOnGenderChange ();
				}
			}
		}

        /// <summary>
        /// Gets or sets the avatar's hair color prefab ID.
        /// </summary>
        /// <value>
        /// Color is set only locally so that new game object's can be updated 
        /// without calling save and fetch all over
        /// </value>
		public int HairColorPrefabID
		{
			get{ return protoData.hairColorPrefabID;}
			set{
				protoData.hairColorPrefabID = value;
				// Only marks the data changed; it does not raise the colour event, which the
				// unlock setters raise after calling this.
				Changed (DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

        public Color HairColor
        {
            get
            {
                // Falls back to the first default hair colour when the stored prefab ID does not
                // resolve.
                return AvatarColors.GetColor(HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0]);
            }
        }

        /// <summary>
        /// Gets or sets the hair color unlock state.
        /// Setter triggers color change event.
        /// Getter should be used only for Avatar ui.
        /// For getting the current color of the avatar, use HairColor.
        /// </summary>
        public ColorUnlock HairColorUnlock
        {
            get
            {
                return AvatarColors.GetColorUnlock(HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0]);
            }
            set
            {
                HairColorPrefabID = value.prefabID;
                CallOnColorChange();
            }
		}

        /// <summary>
        /// Gets or sets the avatar's skin color.
        /// </summary>
        /// <value>
        /// Color is set only locally so that new game object's can be updated 
        /// without calling save and fetch all over
        /// </value>
        public Color SkinColor
        {
			get{ return ColorExtensions.ARGBUIntToColor((uint)protoData.skinColor);}
			set{
				// Stored as the ARGB bits cast to int, so bright colours become negative numbers;
				// the getter casts back to uint to recover them.
				protoData.skinColor = (int)ColorExtensions.ColorToARGBUInt(value);
				Changed (DataChangeImportance.DoesNotTriggerSaveToServer);
				CallOnColorChange();
			}
		}

		/// <summary>
        /// Gets or sets the avatar's clothes color prefab ID.
        /// </summary>
        /// <value>
        /// Color is set only locally so that new game object's can be updated 
        /// without calling save and fetch all over
        /// </value>
        public int ClothesColorPrefabID
        {
			get{ return protoData.clothesColorPrefabID;}
			set{
				protoData.clothesColorPrefabID = value;
				Changed (DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

        public Color ClothesColor {
            get
            {
                return AvatarColors.GetColor(ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
            }
        }

        /// <summary>
        /// Gets or sets the clothes color unlock state.
        /// Setter triggers color change event.
        /// Getter should be used only for Avatar ui.
        /// For getting the current color of the avatar, use ClothesColor.
        /// </summary>
        public ColorUnlock ClothesColorUnlock
        {
            get
            {
                return AvatarColors.GetColorUnlock(ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
            }
            set
            {
                ClothesColorPrefabID = value.prefabID;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Gets or sets the avatar's pants color prefab ID.
        /// </summary>
        /// <value>
        /// Color is set only locally so that new game object's can be updated 
        /// without calling save and fetch all over
        /// </value>
        public int PantsColorPrefabID {
			get{ return protoData.pantsColorPrefabID;}
			set{
				protoData.pantsColorPrefabID = value;
				Changed (DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

        public Color PantsColor
        {
            get
            {
                // Pants fall back to the first default clothes colour, as there is no separate
                // pants default list.
                return AvatarColors.GetColor(PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
            }
        }

        /// <summary>
        /// Gets or sets the pants color unlock state.
        /// Setter triggers color change event.
        /// Getter should be used only for Avatar ui.
        /// For getting the current color of the avatar, use PantsColor.
        /// </summary>
        public ColorUnlock PantsColorUnlock
        {
            get
            {
                return AvatarColors.GetColorUnlock(PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
            }
            set
            {
                PantsColorPrefabID = value.prefabID;
                CallOnColorChange();
            }
        }
		#endregion

		public List<int> GetEquippedItems()
		{
			// Returns the live list, not a copy; callers that change it bypass locking and change
			// notification. May be null for data that never had items.
			return protoData.equippedItems;
		}

		public override string ToString ()
		{
			return string.Format ("[PlayerAvatarSettings: PlayerID={0}, Gender={1}, HairColorPrefabID={2}, SkinColor={3}, ClothesColorPrefabID={4}, PantsColorPrefabID={5}, EquippedItems={6}]", PlayerID, Gender, HairColorPrefabID, SkinColor.ToString(), ClothesColorPrefabID, PantsColorPrefabID, GetEquippedItems().ListToString(","));
		}
		#region loading, saving, serializing


		/// <summary>
		/// Loads avatar settings from file.
		/// </summary>
		/// <returns>The PlayerAvatarSettings.</returns>
		/// <param name="playerID">Identifier.</param>
		public static PlayerAvatarSettings LoadFromFile(long playerID)
		{
			// ID 0 marks an avatar still being created; a file for it would be shared by every
			// local player.
			if (playerID == 0) {
				//Don't try to load settings from file if new avatar is being created, save file would be shared between local players
				return new PlayerAvatarSettings (playerID);
			}
			FileInfo saveFile = GetFile(playerID);
			return LoadFromFile (saveFile);
		}

		/// <summary>
		/// Loads avatar settings from file.
		/// </summary>
		/// <returns>The PlayerAvatarSettings</returns>
		/// <param name="file">File.</param>
		public static PlayerAvatarSettings LoadFromFile(FileInfo file)
		{
			// A missing or empty file yields null, not default settings; callers must handle null.
			if(file.Exists && file.Length > 0)
			{
				try
				{
					byte[] bytes = null;
					lock(avatarFileLock)
					{
						bytes = FileOperations.ReadBinaryFileBytesAuto(file);
					}

					// Deserialising happens outside the lock, since only the file read needs it.
					PlayerAvatarSettings loadedData = new PlayerAvatarSettings();					
					loadedData.Deserialize(bytes);
					return loadedData;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					string destinationFile = FileOperations.GetBakFileName(file.FullName);
					Debug.LogError(string.Format("Failed to load avatar settings, renaming {0} to {1}", file.FullName, destinationFile));
					// A file that cannot be read or parsed is moved aside to a backup name, so the
					// next load finds no file and returns null instead of failing again.
					file.MoveTo(destinationFile);
				}
			}
			return null;
		}

		public override void SaveToDisk(byte[] bytes)
		{
			try
			{
				FileInfo file = GetFile(protoData.playerID);	
				lock(avatarFileLock)
				{
					// Null or empty bytes mean "no settings", so any existing file is deleted
					// instead of leaving stale data.
					if (bytes == null || bytes.Length <= 0) 
					{
						if(file.Exists)
						{
							file.Delete();
							// Refresh updates the cached Exists state of this FileInfo after
							// deleting.
							file.Refresh();
						}
					}
					else 
					{
						FileOperations.WriteBinaryFileAuto(bytes, file, FileOperations.DefaultFileFlags);
					}
				}
			}
			catch(DiskFullException e) {
				// A disk-full error that was already handled only logs a warning, so the player is
				// not warned twice.
				if(e.handled) {
					Debug.LogWarning("Disk full - failed to save player avatar settings");
				}
				else {
					Debug.LogException(e);
					Ekapeli.EkapeliInstance.DiskSpaceWarning();
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		public void Deserialize(byte[] bytes)
		{
            if (bytes != null && bytes.Length > 0)
			{
				protoData = ProtoSerializer.DeserializeProtoObject<ProtoAvatarSettings>(bytes);
			}

			// Also covers the case where the deserializer returned null, so protoData is never
			// null after this.
			if(protoData == null)
				protoData = new ProtoAvatarSettings();
		}

		#endregion

		public override byte[] Serialize()
		{
            lock (protoData)
			{
				return ProtoSerializer.SerializeProtoObject<ProtoAvatarSettings> (protoData);
			}
        }

        public static FileInfo GetFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
        }
        #region user events

        internal void UnEquipItem(int itemID)
        {
			// Nothing to remove when no list exists yet, and no change is reported.
			if (protoData.equippedItems == null)
			{
				return;
			}
			lock (protoData)
			{
				protoData.equippedItems.Remove(itemID);
			}
			Changed (DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        internal void EquipItem(int itemID)
        {
			if (protoData.equippedItems == null)
			{
				protoData.equippedItems = new List<int>();
			}
            // Equipping an item that is already worn is a no-op, keeping the list free of
            // duplicates and raising no change.
            if (!protoData.equippedItems.Contains(itemID))
            {
				lock (protoData)
				{
					protoData.equippedItems.Add(itemID);
				}
				Changed (DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }

        internal bool IsEquipped(int itemID)
        {
            return protoData.equippedItems != null && protoData.equippedItems.Contains(itemID);
        }
        #endregion

        #region avatar update
        public GraphoSerializableID GetSerializableID()
		{
			return GraphoSerializableID.AvatarSettings;
		}

        public event BaseAvatar.AvatarChangedListener genderChangedListener;

		protected void CallOnGenderChange()
		{
            if(genderChangedListener != null)
			    genderChangedListener(true);//Pass true so that when this is triggered from avatar UI, the camera angle can be changed to side-view
		}

        public event BaseAvatar.AvatarChangedListener colorChangedListener;

        protected void CallOnColorChange()
        {
            if(colorChangedListener != null)
                colorChangedListener(true);
        }
        #endregion

    }
}
