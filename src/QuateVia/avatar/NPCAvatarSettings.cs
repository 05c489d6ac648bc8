using System.Collections.Generic;
using Candlelight;
using UnityEngine;
using QuateVia.player;

namespace QuateVia.avatar
{
	/// <summary>
	/// Allows coder-control over an NPC's avatar
	/// </summary>
	[System.Serializable]
	public class NPCAvatarSettings : MonoBehaviour, IAvatarCustomization
	{
		[SerializeField]
		[PropertyBackingField("Gender")]
		private Gender _gender = Gender.boy;
		/// <summary>
		/// Every setter raises its change event even when the value is unchanged.
		/// </summary>
		public Gender Gender
		{
			get
			{
				return _gender;
			}
			set
			{
				_gender = value;
				CallOnGenderChange();
			}
		}

		

		[SerializeField]
		[PropertyBackingField("SkinColor")]
		private Color _skinColor = new Color32(208, 169, 98, 255);
		public Color SkinColor
		{
			get
			{
				return _skinColor;
			}
			set
			{
				_skinColor = value;
				CallOnColorChange();
			}
		}

		[SerializeField]
		[PropertyBackingField("HairColor")]
		private Color _hairColor = new Color32(49, 25, 0, 255);
		public Color HairColor
		{
			get
			{
				return _hairColor;
			}
			set
			{
				_hairColor = value;
				CallOnColorChange();
			}
		}

		[SerializeField]
		[PropertyBackingField("ClothesColor")]
		private Color _clothesColor = Color.blue;
		public Color ClothesColor
		{
			get
			{
				return _clothesColor;
			}
			set {
				_clothesColor = value;
				CallOnColorChange();
			}
		}

		[SerializeField]
		[PropertyBackingField("PantsColor")]
		private Color _pantsColor = Color.red;
		public Color PantsColor
		{
			get
			{
				return _pantsColor;
			}
			set
			{
				_pantsColor = value;
				CallOnColorChange();
			}
		}

		[SerializeField]
		[PropertyBackingField("EquippedItems")]
		private List<int> _equippedItems = new List<int>();

		//Not pretty; compared to the ones in BaseAvatarState this is a bit unoptimal
		//Since BaseAvatar calls this method, I'm equating this to the "old" way of setting the avatar
		public List<int> GetEquippedItems()
		{
			// Returns the live list; edits to it raise no item change event.
			return _equippedItems;
		}

		public void SetEquippedItems(List<int> items)
		{
			// Stores the caller's list itself, so later changes to it also alter this avatar's
			// items.
			_equippedItems = items;
			CallOnItemChange();
		}

		//This is more a hint to the BaseAvatar to update the items catalog in response to gender change
		public event BaseAvatar.AvatarChangedListener genderChangedListener;
		protected void CallOnGenderChange()
		{
			if (genderChangedListener != null)
			{
				// All events pass true to mark the change as coming from an NPC.
				genderChangedListener(true);
			}
		}

		public event BaseAvatar.AvatarChangedListener colorChangedListener;
		protected void CallOnColorChange()
		{
			if (colorChangedListener != null)
			{
				colorChangedListener(true); //Use 'true' to signal NPC avatar
			}
		}

		public event BaseAvatar.AvatarChangedListener itemsChangedListener;
		protected void CallOnItemChange()
		{
			if (itemsChangedListener != null)
			{
				itemsChangedListener(true);
			}
		}

	}
}
