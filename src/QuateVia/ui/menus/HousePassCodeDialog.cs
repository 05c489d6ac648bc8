/*
 * Lets the player set or enter a pass code by placing sidebar pictures into the rooms of a house,
 * with one digit per room. In set mode the rooms are prefilled from PassCodeToVerify and the done
 * button submits. In verify mode the rooms start empty. RoomChanged(true), reached here from
 * ObjectRemoved, compares the assembled code with PassCodeToVerify, and on a match it plays
 * effects and Apply passes the code to codeAppliedListener. Changing CurrentState refreshes the
 * room highlights and whether the sidebar accepts more objects, and a forgot-PIN button appears
 * after many placements or a timeout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using Localization;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Logic for the pass code dialog.
    /// </summary>
    public class HousePassCodeDialog : PINBaseMenu
    {
        /// <summary>
        /// Idle hides the room highlights, while DragObject and ClickObject both show them (see
        /// UpdateCurrentState).
        /// </summary>
        public enum HouseDialogState
        {
            Idle,
            DragObject,
            ClickObject
        }

        /// <summary>
        /// Number of pictures created in the sidebar, and also the largest digit accepted from a
        /// pass code in set mode, since digit n selects sidebar child n.
        /// </summary>
        [SerializeField] private int movableImagesCount = 6;

        [Header("House pass code")]
        [SerializeField] private HouseItemCollection itemCollection;
        [SerializeField] private HouseRoomRegion[] roomRegions;
        /// <summary>
        /// Once this many rooms are filled, IsRoomForMoreObjects turns false and UpdateCurrentState
        /// makes the sidebar non-interactable.
        /// </summary>
        [SerializeField] private int maxObjectsInHouse = 3;
        [Space] 
        [SerializeField] private RectTransform sideBar; 
        [SerializeField] private GameObject movableImageModel;
        [SerializeField] private GameObject draggedObjectImpostor;
        [SerializeField] private GameObject helpText;
        [SerializeField] private TMP_Text helpTextTMP;
        [SerializeField] private GameObject forgotPINButton;
        
        [Space]
        [SerializeField] private GameObject removeObjectEffect;
        [SerializeField] private AudioClip removeObjectSound;
        
        // Must have a particle system and a sound.
        [SerializeField] private GameObject codeCorrectEffect;
        /// <summary>
        /// Delay in scaled game time between the correct-code effects and Apply.
        /// </summary>
        [SerializeField] private float waitAfterCorrectCode = 1f;

        /// <summary>
        /// Seconds of unscaled time, counted from OnShowMenu, before an armed forgot-PIN hint
        /// becomes the visible button.
        /// </summary>
        [SerializeField] private float forgotButtonTimeToAppear = 30f;

        internal Camera GUICam { get; private set; }

        private RectTransform rectTransform;
        private HouseDialogState currentState;

        HouseDraggableObject draggedObject;

        private bool allowAddingObjects;
        /// <summary>
        /// Number of rooms holding a nonzero digit in the code being verified; both forgot-PIN
        /// triggers scale with it.
        /// </summary>
        private int verifyPassCodeNumSlotsUsed;
        private bool allowInputs = true;

        private float menuShownAtTime;
        /// <summary>
        /// Armed by RoomChanged and disarmed by ShowForgetPINButton or CodeCorrectRoutine; while it
        /// is set, Update watches the timeout.
        /// </summary>
        private bool showForgotPINHelp;

        public HouseDialogState CurrentState
        {
            get => currentState;
            set
            {
                // Every assignment, even of the same value, re-runs UpdateCurrentState.
                currentState = value;
                UpdateCurrentState();
            }
        }

        /// <summary>
        /// The object being dragged from/to the sidebar/house.
        /// </summary>
        public HouseDraggableObject DraggedObject
        {
            get => draggedObject;
            set
            {
                draggedObject = value;
                if (value != null)
                {
                    // The impostor is a separate image that follows the pointer through
                    // UpdateDraggedImpostor, showing a copy of the dragged object's sprite.
                    draggedObjectImpostor.SetActive(true);
                    draggedObjectImpostor.GetComponent<Image>().sprite = value.image.sprite;
                }
                else
                {
                    draggedObjectImpostor.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the position in screen coordinates where the dragged object impostors "center" is.
        /// </summary>
        public Vector3 DraggedObjectImpostorPos => draggedObjectImpostor.transform.position; 

        public HouseDraggableObject ClickedObject { get; set; }
        public int DragPointerID { get; set; }

        public bool AllowAddingObjects
        {
            get => allowAddingObjects;
            set
            {
                allowAddingObjects = value;
                // Only the sidebar's CanvasGroup is toggled, so objects already in rooms are
                // unaffected.
                CanvasGroup cg = sideBar.GetComponent<CanvasGroup>();
                cg.interactable = value;
            }
        }

        public bool AllowInputs
        {
            get => allowInputs;
            set
            {
                allowInputs = value;
                // Uses the dialog's own CanvasGroup, so every control beneath it is disabled, for
                // example during CodeCorrectRoutine.
                CanvasGroup cg = GetComponent<CanvasGroup>();
                cg.interactable = value;
            }
        }
        
        /// <summary>
        /// Holds both removal smoke and correct-code effects, so OnHideMenu can destroy any that
        /// DestroyAfter has not yet removed.
        /// </summary>
        private List<ParticleSystem> smokeEffects = new List<ParticleSystem>();

        /// <summary>
        /// Reset in OnShowMenu; ObjectPlaced compares it against twice verifyPassCodeNumSlotsUsed.
        /// </summary>
        private int objectsPlacedCounter = 0;

        #region UI logic
        
        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            // Assigning through the properties hides the impostor and, via UpdateCurrentState,
            // syncs the highlights and the sidebar.
            DraggedObject = null;
            CurrentState = HouseDialogState.Idle;
            GUICam = Game.GetGUICamera();
            forgotPINButton.SetActive(false);


            // RandomizeImages leaves the model inactive, so this only runs while the model is
            // still in its initial active state.
            if (movableImageModel.activeSelf)
            {
                RandomizeImages();
            }
            
            RoomChanged(false);
        }

        internal override void OnShowMenu()
        {
            menuShownAtTime = Time.unscaledTime;
            objectsPlacedCounter = 0;
            forgotPINButton.SetActive(false);

            if (dialogPurpose == DialogPurpose.VerifyPassCode)
            {
                // There should be a message telling what the player should put on the house.
                sound.RandomSound instr = QuateVia.game.SoundInstructor.CreateInstruction(
                    QuateVia.game.InstructionSound.PlayerPassCode);
                // With no instruction, no sound is played.
                if (instr!=null)
                    sound.SoundEngine.Instance.LoadAndPlay(instr);
                
                // Rooms start empty, so the player must rebuild the whole code.
                foreach (HouseRoomRegion region in roomRegions)
                {
                    region.ObjectInSlot = null;
                }

                helpText.SetActive(false);
                helpTextTMP.text = Language.Get("housePassCodeForgotHelp", "HousePassCode");
                
                verifyPassCodeNumSlotsUsed = 0;
                // Counts the nonzero room digits; for example, room digits 3,0,5,0 give 2.
                for (int i = 0; i < roomRegions.Length; i++)
                {
                    int slotNum = GetSlotAssignment(PassCodeToVerify, i);
                    if (slotNum > 0)
                    {
                        verifyPassCodeNumSlotsUsed++;
                    }
                }

                showForgotPINHelp = false;
            }
            else
            {
                for (int i = 0; i < roomRegions.Length; i++)
                {
                    int slotNum = GetSlotAssignment(PassCodeToVerify, i);
                    // Digits outside 0..movableImagesCount are logged and treated as an empty
                    // room.
                    if (slotNum < 0 || slotNum > movableImagesCount)
                    {
                        Debug.LogError("Pass code " + PassCodeToVerify + " contains invalid num: " + slotNum);
                        slotNum = 0;
                    }

                    HouseRoomRegion region = roomRegions[i];
                    if (slotNum <= 0)
                    {
                        region.ObjectInSlot = null;
                    }
                    else
                    {
                        // Child 0 of the sidebar is the hidden model, so digit n selects the nth
                        // created picture.
                        region.ObjectInSlot = sideBar.GetChild(slotNum).GetComponent<HouseDraggableObject>();
                    }
                }
                
                helpText.SetActive(true);
            }

            AllowInputs = true;
            // Passing false refreshes the buttons without checking the code, so the prefilled
            // rooms cannot start CodeCorrectRoutine here.
            RoomChanged(false);
            CurrentState = HouseDialogState.Idle;
        }

        internal override void OnHideMenu()
        {
            // destroy all objects we have created.
            foreach (ParticleSystem ps in smokeEffects)
            {
                Destroy(ps.gameObject);
            }
            smokeEffects.Clear();

            foreach (HouseRoomRegion region in roomRegions)
            {
                region.StopRoomSound();
            }
        }

        /// <summary>
        /// Called every time a room area is added/removed from the house.
        /// </summary>
        public void RoomChanged(bool needToVerify)
        {
            // Enable/disable buttons.
            int assignedRooms = CountAssignedRooms();


            // In set mode the done button stays available, and the player decides when the code is
            // finished.
            if (dialogPurpose == PINBaseMenu.DialogPurpose.SetPassCode)
            {
                doneButton.interactable = true;
                doneButton.gameObject.SetActive(true);
            }
            else
            {
                // We need to set the state to "correct" if all is ok.
                if (needToVerify)
                {
                    // Requires at least one filled room and compares the whole string from
                    // GetPassCode, so the same pictures placed in different rooms do not match.
                    if (assignedRooms > 0 && GetPassCode(assignedRooms).Equals(PassCodeToVerify))
                    {
                        StartCoroutine(CodeCorrectRoutine());
                    }
                }

                // Verify mode has no done button, because success is detected automatically.
                doneButton.gameObject.SetActive(false);

                // Arms the forgot-PIN timer once the player has filled as many rooms as the target
                // code uses. StartCoroutine runs CodeCorrectRoutine up to its first yield at once,
                // so after a match AllowInputs is already false and the hint is not armed.
                if (!showForgotPINHelp && !forgotPINButton.activeSelf
                                       && assignedRooms >= verifyPassCodeNumSlotsUsed
                                       && AllowInputs)
                {
                    showForgotPINHelp = true;
                }
            }

        }

        private IEnumerator CodeCorrectRoutine()
        {
            // Input is locked first, so the rooms cannot change during the delay.
            AllowInputs = false;
            showForgotPINHelp = false;
            forgotPINButton.SetActive(false);

            helpText.SetActive(false);

            for (int i = 0; i < roomRegions.Length; i++)
            {
                if (roomRegions[i].ObjectInSlot != null)
                {
                    // One effect plays at the slot image of each filled room.
                    CodeCorrectEffect((Vector2)roomRegions[i].slotImage.transform.position);
                }
            }
            
            yield return new WaitForSeconds(waitAfterCorrectCode);
            
            Apply();
        }
        
        private int GetSlotAssignment(string passcode, int slot)
        {
            // Strings shorter than 8 characters read as an empty room for every slot.
            if (string.IsNullOrEmpty(passcode) || passcode.Length < 8)
            {
                return 0;
            }

            // The digit for a room sits at index 2 + slot. For example, slot 1 reads index 3, and
            // '4' - '0' gives 4. A non-digit character yields a number outside 0..9.
            return passcode[2 + slot] - '0';
        }

        public override void Apply()
        {
            // The dialog closes before the listener is invoked, and the listener is cleared after
            // one call, so a later Apply reports nothing.
            BackToPreviousMenu();
            if (codeAppliedListener != null)
            {
                codeAppliedListener(GetPassCode(CountAssignedRooms()));
                codeAppliedListener = null;
            }
        }

        /// <returns>true, if it is legal to put a new object in one of the empty rooms.</returns>
        public bool IsRoomForMoreObjects()
        {
            // False while inputs are locked, for example after a correct code, even if rooms are
            // free.
            return AllowInputs && CountAssignedRooms() < maxObjectsInHouse;
        }

        /// <summary>
        /// Counts how many rooms have objects assigned to them.
        /// </summary>
        /// <returns>Number of rooms with assigned objects.</returns>
        public int CountAssignedRooms()
        {
            int assignedRooms = 0;
            foreach (HouseRoomRegion region in roomRegions)
            {
                if (region.ObjectInSlot != null)
                {
                    assignedRooms++;
                }
            }
            return assignedRooms;
        }

        private string GetPassCode(int assignedRooms)
        {
            if (assignedRooms <= 0)
            {
                // Apply reports an empty string when no room is filled.
                return string.Empty;
            }

            // Appends one character per room, in roomRegions order, after whatever
            // GetPassCodeBuilder returns, with '0' for an empty room. For example, rooms holding
            // items 2, none and 5 append "205".
            StringBuilder sb = GetPassCodeBuilder();
            foreach (HouseRoomRegion region in roomRegions)
            {
                if (region.ObjectInSlot != null)
                {
                    sb.Append(region.ObjectInSlot.Index);
                }
                else
                {
                    sb.Append('0');
                }
            }

            return sb.ToString();
        }
        
        #endregion
        
        #region visual helpers

        public void UpdateDraggedImpostor(Vector2 screenPos, Vector2 dragOffset)
        {
            if (DraggedObject != null)
            {
                // Converts the pointer to the dialog's local space with the GUI camera.
                // Subtracting dragOffset keeps the grabbed point of the object under the pointer.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, GUICam, out Vector2 localPos);
                draggedObjectImpostor.transform.localPosition = localPos - dragOffset;
            }
        }
        
        public void UpdateCurrentState()
        {
            switch (CurrentState)
            {
                case HouseDialogState.Idle:
                default:
                    SetRoomHighlights(false);
                    break;
                case HouseDialogState.DragObject:
                    SetRoomHighlights(true);
                    break;
                case HouseDialogState.ClickObject:
                    SetRoomHighlights(true);
                    break;
            }

            // Recomputed on every state change, so the sidebar locks once maxObjectsInHouse rooms
            // are filled or inputs are off.
            AllowAddingObjects = IsRoomForMoreObjects();
        }

        private void SetRoomHighlights(bool on)
        {
            foreach (HouseRoomRegion region in roomRegions)
            {
                region.highlight.SetActive(on);
            }
        }
        
        /// <summary>
        /// Called every time an object is set in a room/slot.
        /// </summary>
        public void ObjectPlaced()
        {
            objectsPlacedCounter++;
            
            // If the target code uses 3 rooms, the 7th placement since the menu was shown reveals
            // the button at once, without waiting for the timeout.
            if (dialogPurpose == PINBaseMenu.DialogPurpose.VerifyPassCode
                && !forgotPINButton.activeSelf
                && objectsPlacedCounter > 2*verifyPassCodeNumSlotsUsed    // (not too often)
                && AllowInputs)
            {
                ShowForgetPINButton();
            }
        }

        /// <summary>
        /// Called when some area in the house is cleared.
        /// </summary>
        public void ObjectRemoved(Vector2 pos, bool playSound = true)
        {
            GameObject smoke = Instantiate(removeObjectEffect);
            // The effect appears at pos but keeps the prefab's z.
            smoke.transform.position = new Vector3(pos.x, pos.y, removeObjectEffect.transform.position.z);
            smokeEffects.Add(smoke.GetComponent<ParticleSystem>());
            // Destroyed after 0.5 s of real time.
            StartCoroutine(DestroyAfter(smoke, 0.5f));
            
            if (playSound)
                sound.SoundEngine.Instance.Play(removeObjectSound);
            
            // Passing true means a removal can be the step that completes the correct code.
            RoomChanged(true);
        }
        
        /// <summary>
        /// Called every time a good house code is entered.
        /// Plays an effect at a slot/area in the house.
        /// </summary>
        private void CodeCorrectEffect(Vector2 pos)
        {
            GameObject effect = Instantiate(codeCorrectEffect);
            // Same handling as the removal smoke, but the effect lives for 1 s.
            effect.transform.position = new Vector3(pos.x, pos.y, codeCorrectEffect.transform.position.z);
            
            smokeEffects.Add(effect.GetComponent<ParticleSystem>());
            StartCoroutine(DestroyAfter(effect, 1f));
        }

        private IEnumerator DestroyAfter(GameObject obj, float delay)
        {
            // Real time is used, so effects still clear when the time scale is 0. Removing the
            // effect from smokeEffects first keeps OnHideMenu from destroying it a second time.
            yield return new WaitForSecondsRealtime(delay);
            smokeEffects.Remove(obj.GetComponent<ParticleSystem>());
            Destroy(obj);
        }
        
        private void Update()
        {
            // Ctrl + t shortcut to submit the correct pass code (editor and development builds only)
            if (Debug.isDebugBuild && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                // Closes the dialog and submits the expected code directly, skipping the room
                // comparison.
                if (Input.GetKeyDown(KeyCode.T))
                {
                    BackToPreviousMenu();
                    codeAppliedListener(PassCodeToVerify);
                }
            }
            
            // The timeout is measured from when the menu was shown, not from arming, so if it has
            // already passed, the button appears on the next frame.
            if (showForgotPINHelp && Time.unscaledTime - menuShownAtTime > forgotButtonTimeToAppear)
            {
                ShowForgetPINButton();
            }
        }

        private void ShowForgetPINButton()
        {
            // Also disarms the timer, so Update stops calling this.
            Debug.Log("Showing the forgot button..");
            forgotPINButton.SetActive(true);
            showForgotPINHelp = false;
        }

        #endregion
        
        #region Sidebar creation

        protected override void RandomizeImages()
        {
            // The first item is the model!
            for (int i = sideBar.childCount-1; i > 0; i--)
            {
                // Runs from the end down to index 1, which keeps the model at index 0.
                // DestroyImmediate updates childCount at once, so the new pictures become children
                // 1..movableImagesCount.
                DestroyImmediate(sideBar.GetChild(i).gameObject);
            }

            // Add as many images as needed
            Random random = GetRandom();
            
            // A copy of the item list. Removing each chosen item means no item is picked twice,
            // which needs at least movableImagesCount items in the collection.
            List<HouseItem> availableItems = new List<HouseItem>(itemCollection.items);
            HashSet<string> letters = new HashSet<string>();
            
            // The model is activated so the clones start active, and deactivated afterwards so it
            // stays hidden.
            movableImageModel.SetActive(true);
            for (int i = 0; i < movableImagesCount; i++)
            {
                int newItemIndex = 0;
                HouseItem newItem = availableItems[0];
                
                // Makes up to 100 random tries for an item whose letter is not yet shown. If all
                // tries fail, the last pick is kept even though its letter repeats.
                for (int repeats = 0; repeats < 100; repeats++)
                {
                    newItemIndex = random.Next(availableItems.Count);
                    newItem = availableItems[newItemIndex];
                    if (!letters.Contains(newItem.LetterText))
                    {
                        break;
                    }
                }

                letters.Add(newItem.LetterText);
                availableItems.RemoveAt(newItemIndex);
                
                GameObject withImage = Instantiate(movableImageModel);
                HouseDraggableObject obj = withImage.GetComponent<HouseDraggableObject>();
                obj.image.sprite = newItem.sprite;
                obj.House = this;
                
                obj.SetLetterText(newItem.LetterText, newItem.letterColor);

                withImage.transform.SetParent(sideBar, false);
                
                // Add click listener
                obj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // obj is declared inside the loop, so each click handler receives its own
                    // picture.
                    ObjectClicked(obj);
                });
            }
            movableImageModel.SetActive(false);            
        }

        /// <summary>
        /// Clicks are ignored while dragging. Any previous selection loses its highlight. Clicking
        /// the selected picture again deselects it and returns to Idle, and clicking another
        /// picture selects it and enters ClickObject.
        /// </summary>
        private void ObjectClicked(HouseDraggableObject obj)
        {
            // Not to be bothered?
            if (CurrentState == HouseDialogState.DragObject)
            {
                return;
            }

            // Click clicked object again?
            if (ClickedObject != null)
            {
                ClickedObject.Highlighted = false;

                // clicked same one? deselect
                if (ClickedObject == obj)
                {
                    ClickedObject = null;
                    CurrentState = HouseDialogState.Idle;
                    sound.SoundEngine.Instance.PlayClickEffect();
                    return;
                }
            }

            // New one? Select it!
            obj.Highlighted = true;
            CurrentState = HouseDialogState.ClickObject;
            ClickedObject = obj;
            sound.SoundEngine.Instance.PlayClickEffect();
        }
        

        #endregion
    }
}
