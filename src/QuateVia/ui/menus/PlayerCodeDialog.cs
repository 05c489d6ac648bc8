/*
 * A picture-based PIN entry dialog. The player picks from randomly ordered image buttons, or
 * presses digit keys 1 to 9, and each pick fills the next empty slot with that button's 1-based
 * position. A slot counts as filled when its image has a sprite, while its code field keeps the
 * chosen number. Slots show either the picture and number or a tinted hidden icon, depending on
 * ShowCode. Apply joins the slot numbers into a string for the registered listener, and disabling
 * the dialog clears all slots and button sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using System.Collections.Generic;

namespace QuateVia.ui.menus
{
	public class PlayerCodeDialog : PINBaseMenu
	{
		[Header("Player Code Dialog")]
		[SerializeField] private PinSlot[] selectedSlots;
		[SerializeField] private Image[] availableImages;
		[SerializeField] private Sprite hiddenIcon;
		[SerializeField] private Color asteriskColor = Color.blue;
		[SerializeField] private TMP_Text caption;

		/// <summary>
		/// Whether filled slots show the chosen picture and number or the hidden icon; reset to
		/// hidden each time the dialog is enabled.
		/// </summary>
		private bool showCode = false;
		//This is the number of slots that have a value.
		private int numAssigned;

		private void OnEnable()
		{
			ShowCode(false);
		}

		private void Start()
		{
			//Don't RandomizeImages in Awake. Interdependencies won't have initialized.
			if(availableImages[0].sprite == null)
			{
				Debug.LogWarning("Randomizing images on start");

				RandomizeImages();
			}
		}

		protected override void RandomizeImages()
		{
			// Deals sprites without replacement: each chosen sprite is removed from the working
			// list, so no two buttons share one, and the collection must hold at least as many
			// sprites as there are buttons.
			var rng = GetRandom();
			var spriteList = new List<Sprite>(spriteCollection.sprites);

			// Randomly select sprites from the collection into the available image buttons.
			for (int i = 0; i < availableImages.Length; i++)
			{
				int index = rng.Next(spriteList.Count);

				availableImages[i].sprite = spriteList[index];

				spriteList.RemoveAt(index);
			}
		}

		private void OnDisable()
		{
			// Resets the count and all sprites so the next showing starts with empty slots.
			numAssigned = 0;

			// Clear the available images.
			foreach (var image in availableImages)
			{
				image.sprite = null;
			}

			// Clear the selected images.
			foreach (PinSlot slot in selectedSlots)
			{
				slot.image.gameObject.SetActive(false);
				slot.image.sprite = null;
				slot.image.color = Color.white;
				slot.text.text = string.Empty;
			}
		}

		/// <summary>
		/// Fills only the first empty slot; if every slot is already filled the pick is ignored and
		/// the count stays unchanged.
		/// </summary>
		public void AssignNextPicture(Image image)
		{
			bool assigned = false;

			for (int i = 0; i < selectedSlots.Length; i++)
			{
				PinSlot slot = selectedSlots[i];

				if ((slot.image.sprite == null) && !assigned)
				{
					slot.code = GetNumber(image);

					if (showCode)
					{
						slot.image.sprite = image.sprite;
						slot.image.color = Color.white;
						slot.image.gameObject.SetActive(true);
						slot.text.SetText("{0}", slot.code);
					}
					else
					{
						slot.image.sprite = hiddenIcon;
						slot.image.gameObject.SetActive(true);
						slot.image.color = asteriskColor;
					}

					assigned = true;
					numAssigned++;
				}
			}

			// Done is usable only with no slots or all slots filled; for example, with four slots
			// it is off after two picks and on again after the fourth.
			doneButton.interactable = (numAssigned == 0 || numAssigned == selectedSlots.Length);
		}

		/// <summary>
		/// Find the number of the available image.
		/// 
		/// Done in terms of images because we want to be able to randomize the
		/// images and that's the only thing available.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		private int GetNumber(Image image)
		{
			// Returns the button's 1-based position, so the first button gives 1 and the ninth
			// gives 9; ShowCode relies on this by indexing with code minus 1.
			for (int i = 0; i < availableImages.Length; i++)
			{
				if (availableImages[i] == image)
				{
					return (i + 1);
				}
			}

			//Couldn't find it.
			return -1;
		}

		public void RemoveAssigned(PinSlot slot)
		{
			// Only a slot that held a sprite lowers the count, so removing an already empty slot
			// leaves it unchanged.
			if (slot.image.sprite != null)
			{
				numAssigned--;
			}

			slot.image.gameObject.SetActive(false);
			slot.image.sprite = null;
			slot.image.color = Color.white;
			slot.text.text = string.Empty;
			slot.code = -1;

			doneButton.interactable = (numAssigned == 0 || numAssigned == selectedSlots.Length);
		}

		/// <summary>
		/// Builds the code from the assigned slots and passes it to the listener.
		/// 
		/// Called from the Done button.
		/// </summary>
		public override void Apply()
		{
			//Erasing the password to an empty string.
			if (numAssigned == 0)
			{
				// Clearing every slot hands the listener an empty string instead of a code.
				BackToPreviousMenu();

				if (codeAppliedListener != null)
				{
					codeAppliedListener(string.Empty);
					codeAppliedListener = null;
				}

				return;
			}

			//Add all the numbers in sequence to create the code.
			StringBuilder builder = GetPassCodeBuilder();
			
			// Every slot's number is appended in order, so codes 3, 1 and 4 add "314".
			foreach (PinSlot slot in selectedSlots)
			{
				builder.Append(slot.code);
			}
			
			BackToPreviousMenu();
			
			if (codeAppliedListener != null)
			{
				codeAppliedListener(builder.ToString());
				// The listener is dropped after one call, so a later Apply reaches it only if it
				// is registered again.
				codeAppliedListener = null;
			}
		}

		public void ShowCode(bool value)
		{
			showCode = value;

			if (showCode)
			{
				for (int i = 0; i < selectedSlots.Length; i++)
				{
					PinSlot slot = selectedSlots[i];

					if (slot.image.sprite != null)
					{
						slot.image.gameObject.SetActive(true);
						// Restores the real picture from the chosen button, since hidden mode
						// replaced the slot's sprite with the hidden icon.
						slot.image.sprite = availableImages[slot.code - 1].sprite;
						slot.GetComponentInChildren<TMP_Text>().SetText("{0}", slot.code);
					}

					slot.image.color = Color.white;
				}
			}
			else
			{
				foreach (PinSlot slot in selectedSlots)
				{
					if (slot.image.sprite != null)
					{
						slot.image.gameObject.SetActive(true);
						slot.image.sprite = hiddenIcon;
						slot.image.color = asteriskColor;
						slot.text.text = string.Empty;
					}
					else
					{
						slot.image.color = Color.white;
					}
				}
			}
		}

		public void ClearPin()
		{
			for (int i = 0; i < selectedSlots.Length; i++)
			{
				PinSlot slot = selectedSlots[i];

				slot.code = -1;
				slot.image.sprite = null;
				slot.image.gameObject.SetActive(false);	
				slot.image.color = Color.white;
				slot.text.text = string.Empty;
			}

			numAssigned = 0;

			// With every slot empty the count is zero, which the Done rule allows.
			doneButton.interactable = true;
		}

		internal override void Init(long seed, string caption)
		{
			base.Init(seed, caption);
			this.caption.text = caption;
		}

		/// <summary>
		/// Handle key input on the dialog.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Backspace))
			{
				// Backspace clears the last filled slot, scanning from the end.
				for (int i = selectedSlots.Length - 1; i >= 0; i--)
				{
					if (selectedSlots[i].image.sprite != null)
					{
						RemoveAssigned(selectedSlots[i]);
						break;
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
			{
				// Keys 1 to 9, on the top row or the keypad, pick buttons 0 to 8, so the array
				// needs at least nine entries.
				AssignNextPicture(availableImages[0]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
			{
				AssignNextPicture(availableImages[1]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
			{
				AssignNextPicture(availableImages[2]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
			{
				AssignNextPicture(availableImages[3]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
			{
				AssignNextPicture(availableImages[4]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
			{
				AssignNextPicture(availableImages[5]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
			{
				AssignNextPicture(availableImages[6]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
			{
				AssignNextPicture(availableImages[7]);
			}
			else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
			{
				AssignNextPicture(availableImages[8]);
			}
			else if (doneButton.interactable && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
			{
				// Enter submits only while Done is usable, following the same rule as the button.
				Apply();
			}
		}
	}
}
