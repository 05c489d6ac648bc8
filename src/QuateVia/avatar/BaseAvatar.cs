/*
 * Builds and dresses a character model under this component. Awake instantiates modelPrefab as a
 * child, sets up its Animator and caches named bones and meshes. It hides every top-level child
 * except the root and head, then subscribes to gender and color events on avatarCustomization.
 * Clothing is tracked in equippedItemsVisible, a slot-to-item map that WearItem and UnWearItem
 * keep in step with the item objects parented to bones. SetupItems rebuilds that map from the
 * customization's equipped IDs, wears the queued prefabs and fills empty slots with gender
 * defaults. Gender, item and color refreshes run only while the component is enabled; otherwise
 * they record a bit in updated, which OnEnable replays.
 */
using System;
using System.Collections.Generic;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.avatar
{
    [SelectionBase]
    public abstract class BaseAvatar : MonoBehaviour
    {
        public Material femaleHeadMaterial;
        public Material maleHeadMaterial;
        public Material pupilMaterial;
        public GameObject modelPrefab;
        public RuntimeAnimatorController animationController;
        public Avatar animationAvatar;
        /// <summary>
        /// Child created from modelPrefab in Awake; every bone, mesh and cloth-model lookup below
        /// searches inside it.
        /// </summary>
        private GameObject modelInstance;

        /// <summary>
        /// Pending-refresh bits written while the component is disabled and replayed by OnEnable.
        /// Each successful refresh resets it to None.
        /// </summary>
        protected UpdateType updated = UpdateType.None;

        public delegate void AvatarChangedListener(bool updateColors);

        /// <summary>
        /// Called with equipped true on wear and false on removal, but only when a wear or unwear
        /// call passes saveToProfile.
        /// </summary>
        public delegate void ItemEquipListener(WearableItem item, bool equipped);

        /// <summary>
        /// Prefabs queued for wearing. SetupItems inserts into it and WearPendingItems instantiates
        /// and then empties it.
        /// </summary>
        public List<GameObject> itemsToWear;
        /// <summary>
        /// Slot bits this avatar refuses. SetupItems skips any equipped item whose whole slot value
        /// falls inside this mask.
        /// </summary>
        [BitMask] public AvatarSlot forbiddenSlots = AvatarSlot.none;
        /// <summary>
        /// All AvatarSlot values, cached once in Awake so that slot loops do not call
        /// Enum.GetValues each time.
        /// </summary>
        protected AvatarSlot[] avatarSlotValues;
        /// <summary>
        /// Worn items keyed by each item's own slot, with at most one item per key. Entries point
        /// at the instantiated item components, not at prefabs.
        /// </summary>
        protected Dictionary<AvatarSlot, WearableItem> equippedItemsVisible = new Dictionary<AvatarSlot, WearableItem>(new AvatarSlotComparer());
        /// <summary>
        /// Scratch list WearItem uses to collect overlapping slots before removing them, because
        /// UnWearItem changes the dictionary being enumerated.
        /// </summary>
        private List<AvatarSlot> removeSlots;

        private GameObject headBone;
        private GameObject rootBone;
        private GameObject leftHandBone;
        private GameObject rightHandBone;
        private GameObject rightFootBone;
        private GameObject leftFootBone;
        private GameObject leftPupil;
        private GameObject rightPupil;
        private GameObject headModel;
        private GameObject feetModel;
        private GameObject handsModel;

        /// <summary>
        /// MeshCollider added to the head bone on the first hat placement. It stays disabled except
        /// during that method's raycast.
        /// </summary>
        private Collider headCollider;
        /// <summary>
        /// Collider found on the current hair item, or null when no hair is worn. It is used only
        /// as a raycast target when seating a hat.
        /// </summary>
        private Collider hairCollider;
        /// <summary>
        /// Added on the first hat-and-hair clip, then reused for later clips and restores.
        /// </summary>
        private HairClipper hairClipper;
        /// <summary>
        /// Shared scratch list that GetComponentsInChildren clears and refills.
        /// LoadSkinnedMeshRenderers returns this same list, so a caller that edits the returned
        /// list edits this field.
        /// </summary>
        private List<Renderer> renderers = new List<Renderer>();

        /// <summary>
        /// Source of gender, colors and equipped item IDs. It must be non-null by the time Awake
        /// subscribes to its events.
        /// </summary>
        protected IAvatarCustomization avatarCustomization;
        protected ItemEquipListener itemEquipListener;

        /// <summary>
        /// Indices into the head mesh's blend shapes. UpdateGender uses Girl (5) to set the head's
        /// shape weight.
        /// </summary>
        public enum Morphs
        {
            EyesClosed = 0,
            MouthOpen = 1,
            Happy = 2,
            Sad = 3,
            Angry = 4,
            Girl = 5
        };

        public GameObject ModelInstance => modelInstance;

        /// <summary>
        /// The order of steps matters here. The model must exist before bones are looked up, and
        /// the bones must be cached before UpdateGender and the item setup it triggers can attach
        /// or recolor anything.
        /// </summary>
        protected virtual void Awake()
        {
            // Cached slot list, later used by ClearEquippedItems and WearItem to walk every slot
            // bit.
            avatarSlotValues = Enum.GetValues(typeof(AvatarSlot)) as AvatarSlot[];
            removeSlots = new List<AvatarSlot>();

            // The instance is reparented under this transform with identity local placement, so it
            // follows the avatar's own position, rotation and scale.
            modelInstance = Instantiate(modelPrefab);
            modelInstance.name = "AvatarModel";
            modelInstance.SetLayerRecursively(gameObject.layer);
            modelInstance.transform.parent = transform;
            modelInstance.transform.localScale = new Vector3(1F, 1F, 1F);
            modelInstance.transform.localPosition = Vector3.zero;
            modelInstance.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));

            // Done at runtime because we want it to work with custom test objects on editor
            animator = modelInstance.GetComponent<Animator>();
            if (animator == null)
                animator = modelInstance.AddComponent<Animator>();
            // Root motion is turned off so animation clips cannot move the model away from this
            // transform. CullCompletely stops animating the model while none of its renderers are
            // visible.
            animator.runtimeAnimatorController = animationController;
            animator.avatar = animationAvatar;
            animator.applyRootMotion = false;
            animator.cullingMode = AnimatorCullingMode.CullCompletely;

            // Each lookup assumes the model contains a child with that exact name. If the lookup
            // yields null, reading .gameObject throws and Awake stops here.
            headBone = modelInstance.transform.FindTransformInChildren("Head").gameObject;
            rootBone = modelInstance.transform.FindTransformInChildren("Root").gameObject;
            headModel = modelInstance.transform.FindTransformInChildren("HeadModel").gameObject;
            feetModel = modelInstance.transform.FindTransformInChildren("Feet").gameObject;
            handsModel = modelInstance.transform.FindTransformInChildren("Hands").gameObject;

            leftHandBone = modelInstance.transform.FindTransformInChildren("LeftHandIndex2").gameObject;
            rightHandBone = modelInstance.transform.FindTransformInChildren("RightHandIndex2").gameObject;
            leftFootBone = modelInstance.transform.FindTransformInChildren("LeftFoot").gameObject;
            rightFootBone = modelInstance.transform.FindTransformInChildren("RightFoot").gameObject;
            leftPupil = modelInstance.transform.FindTransformInChildren("left_pupil").gameObject;
            rightPupil = modelInstance.transform.FindTransformInChildren("right_pupil").gameObject;

            // The optional EyeFollower on the same object receives the pupils, head bone and head
            // model found above.
            EyeFollower eyeFollower = gameObject.GetComponent<EyeFollower>();
            if (eyeFollower != null)
            {
                eyeFollower.leftEye = leftPupil.gameObject;
                eyeFollower.rightEye = rightPupil.gameObject;
                eyeFollower.head = headBone.gameObject;
                eyeFollower.headModel = headModel;
            }

            GameObject microMale =
                modelInstance.transform.FindTransformInChildren("MicroMaleOriginal").gameObject;
            microMale.SetActive(false);
            // Both pupils receive pupilMaterial and neither casts nor receives shadows.
            Renderer renderer = leftPupil.GetComponent<Renderer>();
            renderer.material = pupilMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer = rightPupil.GetComponent<Renderer>();
            renderer.material = pupilMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            // Hides every direct child of the model except Root and HeadModel. Cloth meshes hidden
            // here come back only when a worn item activates them through GetClothModel.
            for (int i = 0; i < modelInstance.transform.childCount; i++)
            {
                GameObject obj = modelInstance.transform.GetChild(i).gameObject;
                if (obj.name == "Root" || obj.name == "HeadModel") continue;
                obj.SetActive(false);
            }

            // Destroy is deferred to the end of the frame, so this object still exists for the
            // rest of Awake.
            GameObject morphTargets = modelInstance.transform.FindTransformInChildren("morphtargets").gameObject;
            Destroy(morphTargets);

            // Colors (3) includes the Items bit (2). UpdateGender therefore sees pending items and
            // runs UpdateItemsAndColors, which dresses the avatar for the first time.
            updated = UpdateType.Colors;
            UpdateGender();
            avatarCustomization.genderChangedListener += UpdateGender;
            avatarCustomization.colorChangedListener += UpdateColors;
        }

        /// <summary>
        /// Checks are ordered Gender, then Items, then Colors, and only the first match runs.
        /// Colors (3) contains the Gender bit, so a pending Colors value is replayed through
        /// UpdateGender, which also handles items when the Items bit is set. With updated = Items
        /// (2), the Gender test gives 2 &amp; 1 = 0 and the item branch runs.
        /// </summary>
        protected virtual void OnEnable()
        {
            // was updated when avatar slot inactive
            if ((updated & UpdateType.Gender) == UpdateType.Gender)
            {
                UpdateGender();
            }
            else if ((updated & UpdateType.Items) == UpdateType.Items)
            {
                UpdateItemsAndColors();
            }
            else if ((updated & UpdateType.Colors) == UpdateType.Colors)
            {
                UpdateColors();
            }
        }

        /// <summary>
        /// For each current clip on layer 0 whose name contains "idle" (any case), Play is called
        /// with the clip's name as the state name and a random fraction of the clip length as the
        /// time. This assumes a state with that name exists.
        /// </summary>
        protected virtual void Start()
        {
            AnimatorClipInfo[] clipInfos = animator.GetCurrentAnimatorClipInfo(0);
            if (clipInfos != null)
            {
                foreach (AnimatorClipInfo clipInfo in clipInfos)
                {
                    if (clipInfo.clip.name.ToLowerInvariant().IndexOf("idle") >= 0)
                    {
                        animator.Play(clipInfo.clip.name, 0, clipInfo.clip.length * UnityEngine.Random.Range(0f, 1f));
                    }
                }
            }
        }

        /// <summary>
        /// The listeners are detached so the customization object stops calling back into a
        /// destroyed avatar.
        /// </summary>
        private void OnDestroy()
        {
            if (avatarCustomization != null)
            {
                avatarCustomization.genderChangedListener -= UpdateGender;
                avatarCustomization.colorChangedListener -= UpdateColors;
            }
        }

        /// <summary>
        /// Rebuilds worn items and then, unless updateColors is false, recolors them. When
        /// disabled, it only records a pending bit for OnEnable.
        /// </summary>
        public void UpdateItemsAndColors(bool updateColors = true)
        {
            if (!enabled)
            {
                updated |= UpdateType.Colors;
                return;
            }
            // false here stops SetupItems from recoloring, because recoloring is done once below.
            SetupItems(false);
            if (updateColors)
            {
                UpdateColors();
            }
            updated = UpdateType.None;
        }

        /// <summary>
        /// Removes all visible items and reads the customization's equipped IDs. Valid prefabs are
        /// queued at the front of itemsToWear, then all queued prefabs are worn and remaining empty
        /// slots get defaults. The Items bit is added to updated at the end.
        /// </summary>
        protected virtual void SetupItems(bool updateColorsImmediately = true)
        {
            ClearEquippedItems();

            // Wear equipped items
            if (avatarCustomization.GetEquippedItems() != null)
            {
                // IDs whose lookup throws are collected here and removed only after the loop, so
                // the equipped collection is not changed while it is being enumerated.
                List<int> removeKeys = null;
                foreach (int itemID in avatarCustomization.GetEquippedItems())
                {
                    try
                    {
                        GameObject itemObject = WearableItems.Instance.GetPrefab(itemID);
                        if (itemObject != null)
                        {
                            // The check is skipped entirely when forbiddenSlots is none.
                            // Otherwise, an item with no WearableItem is skipped, and so is an
                            // item whose slot bits all lie inside the mask. Example: mask hat|hair
                            // and slot hat gives (hat|hair) & hat == hat, so the item is skipped.
                            if (forbiddenSlots != AvatarSlot.none)
                            {
                                WearableItem item = itemObject.GetComponent<WearableItem>();
                                if (item == null || (forbiddenSlots & item.slot) == item.slot)
                                    continue;
                            }
                            // Inserting at index 0 means later IDs are worn first. Prefabs already
                            // queued from elsewhere are worn after all of these.
                            itemsToWear.Insert(0, itemObject);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Got exception while equipping item ID " + itemID + ", ignoring..");
                        Debug.LogWarning(e);
                        if (removeKeys == null)
                            removeKeys = new List<int>();
                        removeKeys.Add(itemID);
                    }
                }

                // Remove missing items
                if (removeKeys != null && removeKeys.Count > 0)
                {
                    foreach (int removeItemID in removeKeys)
                    {
                        avatarCustomization.GetEquippedItems().Remove(removeItemID);
                        Debug.Log(" - Unequip missing item " + removeItemID);
                    }
                }
            }

            // Items are worn before defaults, so SetDefaultSlot finds the slots already taken by
            // real items and leaves them alone.
            WearPendingItems(false);
            WearDefaultItems(false);
            if (updateColorsImmediately)
            {
                UpdateColors();
            }
            updated |= UpdateType.Items;
        }

        /// <summary>
        /// Wear items waiting for initialization to avoid calling
        /// slow Instantiate of prefabs before PopupEquipHints is displayed
        /// </summary>
        /// <param name="updateColors"></param>
        protected void WearPendingItems(bool updateColors = true)
        {
            for (int i = 0; i < itemsToWear.Count; i++)
            {
                GameObject itemObject = itemsToWear[i];
                if (itemObject != null)
                {
                    // WearItem throws when the prefab lacks a WearableItem. In that case the
                    // exception leaves the loop, and itemsToWear is not cleared.
                    WearItem(itemObject, false, updateColors);
                }
                else
                {
                    Debug.LogWarning("Null entry in itemsToWear");
                }
            }
            itemsToWear.Clear();
        }

        /// <summary>
        /// Clears all equipped items on avatar visually.
        /// </summary>
        public void ClearEquippedItems()
        {
            // Worn slots are first folded into one bitmask, because UnWearItem removes entries
            // from equippedItemsVisible and cannot be called while its keys are being enumerated.
            int currentSlotFlags = 0;
            foreach (AvatarSlot currentSlot in equippedItemsVisible.Keys)
                currentSlotFlags |= (int)currentSlot;

            // Every enum value sharing a bit with the mask is unworn. The none value (0) never
            // matches. A value that matches but has no entry still runs UnWearItem's hat, hair and
            // head follow-up steps.
            for (int i = 0; i < avatarSlotValues.Length; i++)
            {
                if ((currentSlotFlags & (int)avatarSlotValues[i]) != 0)
                {
                    UnWearItem(avatarSlotValues[i], false);
                }
            }
        }

        /// <summary>
        /// Equip default items to empty slots
        /// </summary>
        /// <param name="updateColors"></param>
        public void WearDefaultItems(bool updateColors = true)
        {
            // Each call fills one slot only if it is empty, checked in the order hands, feet,
            // hair, shirt, pants. A default worn here can itself make WearItem call this method
            // again.
            SetDefaultSlot(AvatarSlot.hands);
            SetDefaultSlot(AvatarSlot.feet);
            SetDefaultSlot(AvatarSlot.hair);
            SetDefaultSlot(AvatarSlot.shirt);
            SetDefaultSlot(AvatarSlot.pants);

            if (updateColors)
            {
                UpdateColors();
            }
        }

        /// <summary>
        /// Wears the gender's default item for avatarSlot only when nothing is keyed at that slot
        /// and no worn item lists the slot in its UsedSlots. Lookup or wear failures are logged and
        /// swallowed.
        /// </summary>
        public void SetDefaultSlot(AvatarSlot avatarSlot)
        {
            if (!equippedItemsVisible.ContainsKey(avatarSlot))
            {
                // The default ID depends on the current avatarCustomization.Gender, so after a
                // gender change the defaults are different items.
                int defaultItemID = DefaultItems.GetDefaulSlotItemID(avatarSlot, avatarCustomization.Gender);
                try
                {
                    GameObject itemObject = WearableItems.Instance.GetPrefab(defaultItemID);
                    if (itemObject != null)
                    {
                        // Check existing items
                        foreach (KeyValuePair<AvatarSlot, WearableItem> wornItem in equippedItemsVisible)
                        {
                            // Item that will be equipped should be removed already from this slot
                            // In this case this slot has something weared and therefore should skip it
                            // Otherwise default item may replace an existing item.
                            if ((wornItem.Value.UsedSlots & avatarSlot) != AvatarSlot.none)
                                return;
                        }
                        // The default is not saved to the profile (no equip listener call) and is
                        // not recolored here. The caller decides when colors are refreshed.
                        WearItem(itemObject, false, false);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Couldn't set default item for slot " + avatarSlot);
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Instantiates the prefab and removes whatever it replaces: its own slot, any slot in
        /// hideSlots, and any worn item whose UsedSlots overlap its own. It then attaches the new
        /// item to its bone, mirrors gloves and shoes, shows a built-in cloth mesh if needed and
        /// registers the item. Emptied slots are refilled with defaults. Returns the new instance.
        /// </summary>
        public GameObject WearItem(GameObject itemPrefab, bool saveToProfile = false, bool updateColors = true)
        {
            // Wear item
            GameObject itemObject = Instantiate(itemPrefab);
            // The instance takes the avatar's layer, so cameras and raycasts filtered by layer
            // treat it like the body.
            itemObject.SetLayerRecursively(gameObject.layer);
            WearableItem item = itemObject.GetComponent<WearableItem>();
            if (item == null)
            {
                throw new Exception("Item \"" + itemObject.name + "\" does not contain WearableItem component!");
            }

            // defaultItemsChecked becomes true whenever anything was removed. That later makes
            // WearDefaultItems refill slots the removal left empty.
            bool defaultItemsChecked = UnWearItem(item.slot, saveToProfile);

            // Removed weared items
            for (int i = 0; i < avatarSlotValues.Length; i++)
            {
                AvatarSlot slot = avatarSlotValues[i];
                // The item's own slot is excluded here because it was already cleared on the line
                // above.
                if (slot != item.slot && (item.hideSlots & slot) != 0)
                {
                    // Item will hide weared item
                    UnWearItem(slot, saveToProfile);
                    defaultItemsChecked = true;
                }
            }

            // Slots are only collected in this loop; removing them here would change
            // equippedItemsVisible during its own enumeration.
            foreach (KeyValuePair<AvatarSlot, WearableItem> equippedItem in equippedItemsVisible)
            {
                if ((equippedItem.Value.UsedSlots & item.UsedSlots) != 0)
                {
                    if (!removeSlots.Contains(equippedItem.Key))
                        removeSlots.Add(equippedItem.Key);
                }
            }

            for (int i = 0; i < removeSlots.Count; i++)
            {
                UnWearItem(removeSlots[i], saveToProfile);
                defaultItemsChecked = true;
            }

            // removeSlots is a shared field and must be empty for the next WearItem call,
            // including calls made by WearDefaultItems below.
            removeSlots.Clear();

            // Attach item to bone
            GameObject itemBone = GetBone(item.slot);
            if (itemBone != null)
            {
                // The item takes the bone's exact position, rotation and scale. Offsets must
                // therefore be built into the prefab itself.
                itemObject.transform.parent = itemBone.transform;
                itemObject.transform.localPosition = Vector3.zero;
                itemObject.transform.localRotation = Quaternion.identity;
                itemObject.transform.localScale = Vector3.one;
            }

            // For these two slots a second copy goes on the opposite bone. UnWearItem later finds
            // that copy by name.
            if (item.slot == AvatarSlot.gloves ||
                item.slot == AvatarSlot.shoes)
            {
                WearMirrorItem(item.slot, itemPrefab);
            }

            // A DefaultModelItem turns on one of the model's built-in cloth meshes instead of
            // relying only on its own mesh. A missing mesh throws after the instance has already
            // been created.
            if (item is DefaultModelItem)
            {
                DefaultModelItem modelItem = (DefaultModelItem)item;
                if (modelItem.defaultModel != ClothModel.None)
                {
                    GameObject defaultModel = GetClothModel(modelItem.defaultModel);
                    if (defaultModel == null)
                    {
                        throw new Exception("Item \"" + itemObject.name + "\" cloth model not found!");
                    }
                    if (modelItem.clothMaterial != null)
                    {
                        defaultModel.GetComponent<Renderer>().material = modelItem.clothMaterial;
                        // Fills the shared renderers list with this cloth model's renderers so
                        // that only they get the skin color right away.
                        defaultModel.GetComponentsInChildren(renderers);
                        UpdateSkinColor(renderers);
                    }
                    defaultModel.SetActive(true);
                    defaultModel.SetLayerRecursively(gameObject.layer);
                }
            }

            // The item is registered before hair clipping and default filling below, because both
            // read this map. This also stops defaults from overwriting the slot.
            equippedItemsVisible[item.slot] = item;

            // Profile notification happens only for user-driven wears; defaults and setup pass
            // false.
            if (saveToProfile && itemEquipListener != null)
            {
                itemEquipListener(item, true);
            }

            // Clip hair
            if (item.slot == AvatarSlot.hat || item.slot == AvatarSlot.hair)
            {
                CheckHairClipping();
            }

            // Default items check
            if (defaultItemsChecked)
                WearDefaultItems(false);

            if (updateColors)
            {
                UpdateColors();
            }

            // A head-slot item replaces the base head, so the head mesh and both pupils are
            // hidden.
            if (item.slot == AvatarSlot.head)
            {
                SetHeadActive(false);
            }
            if (item.slot == AvatarSlot.hair)
            {
                // The hair collider is stored before SetHeadItemPosition runs just below, so a
                // worn hat is seated against the new hair.
                hairCollider = itemObject.GetComponentInChildren<Collider>();
            }
            if (item.slot == AvatarSlot.hat || item.slot == AvatarSlot.hair)
            {
                SetHeadItemPosition();
            }
            return itemObject;
        }

        /// <summary>
        /// Removes the item keyed at slot, if any, and returns whether one was there. The hat, hair
        /// and head follow-up steps run even when the slot was empty.
        /// </summary>
        public bool UnWearItem(AvatarSlot slot, bool saveToProfile = false)
        {
            WearableItem wornItem;
            equippedItemsVisible.TryGetValue(slot, out wornItem);
            if (wornItem != null)
            {
                if (saveToProfile && itemEquipListener != null)
                {
                    itemEquipListener(wornItem, false);
                }
                // A cloth mesh shown by this item is hidden again. If another worn item uses the
                // same cloth model, it is hidden too.
                if (wornItem is DefaultModelItem)
                {
                    DefaultModelItem modelItem = (DefaultModelItem)wornItem;
                    if (modelItem.defaultModel != ClothModel.None)
                    {
                        GameObject defaultModel = GetClothModel(modelItem.defaultModel);
                        if (defaultModel != null)
                        {
                            defaultModel.SetActive(false);
                        }
                    }
                }

                // The name is read before Destroy so the mirrored copy can be found by it. Both
                // copies come from the same prefab, so they share a name.
                string itemName = wornItem.gameObject.name;
                // Destroy is deferred, so the item object still exists until the end of the frame.
                Destroy(wornItem.gameObject);

                if (wornItem.slot == AvatarSlot.gloves ||
                    wornItem.slot == AvatarSlot.shoes)
                {
                    GameObject mirrorBone = GetMirrorBone(wornItem.slot);
                    if (mirrorBone != null)
                    {
                        Transform mirrorTrans = mirrorBone.transform.FindNotInActive(itemName);
                        if (mirrorTrans != null)
                        {
                            // The copy is deactivated first so it disappears now rather than when
                            // the deferred Destroy completes.
                            mirrorTrans.gameObject.SetActive(false);
                            Destroy(mirrorTrans.gameObject);
                        }
                    }
                }

                equippedItemsVisible.Remove(slot);
            }

            // Clipping and hat seating are recomputed because the hat or hair they depend on has
            // changed.
            if (slot == AvatarSlot.hat || slot == AvatarSlot.hair)
            {
                CheckHairClipping();
            }
            if (slot == AvatarSlot.hair)
            {
                hairCollider = null;
            }
            // With the head slot empty, the base head and pupils are shown again.
            if (slot == AvatarSlot.head)
            {
                SetHeadActive(true);
            }
            if (slot == AvatarSlot.hat || slot == AvatarSlot.hair)
            {
                SetHeadItemPosition();
            }
            return wornItem != null;
        }

        /// <summary>
        /// Seats the worn hat on whichever surface its "Raycast" marker meets first, hair or head.
        /// It does nothing when no hat is worn or the hat has no marker.
        /// </summary>
        private void SetHeadItemPosition()
        {
            if (!equippedItemsVisible.ContainsKey(AvatarSlot.hat))
            {
                return;
            }
            WearableItem hatItem = equippedItemsVisible[AvatarSlot.hat];
            Transform raycastTrans = hatItem.transform.FindTransformInChildren("Raycast");
            if (raycastTrans != null)
            {
                RaycastHit hairHit = new RaycastHit();
                RaycastHit headHit = new RaycastHit();
                bool hairHitSuccessful = false, headHitSuccessful = false;

                // Distances are multiplied by the hat's world x scale, so the cast covers the same
                // part of the model at any avatar scale.
                float scale = hatItem.transform.lossyScale.x;
                // The ray starts 10 scaled units behind the marker and points along its forward
                // direction. The casts below reach 100 scaled units.
                Ray ray = new Ray(raycastTrans.position - raycastTrans.forward * 10 * scale, raycastTrans.forward);
                if (hairCollider != null)
                {
                    // The collider is enabled only around its own cast and left disabled
                    // otherwise.
                    hairCollider.enabled = true;
                    hairHitSuccessful = hairCollider.Raycast(ray, out hairHit, 100 * scale);
                    hairCollider.enabled = false;
                }

                if (headCollider == null)
                {
                    // Built from the head renderer's shared mesh on the first call and reused
                    // afterwards.
                    headCollider = headBone.AddComponent<MeshCollider>();
                    ((MeshCollider)headCollider).sharedMesh =
                        headModel.GetComponent<SkinnedMeshRenderer>().sharedMesh;
                }
                headCollider.enabled = true;
                headHitSuccessful = headCollider.Raycast(ray, out headHit, 100 * scale);
                headCollider.enabled = false;

                Vector3 hitPos = Vector3.zero;
                if (hairHitSuccessful)
                {
                    hitPos = hairHit.point;
                }
                if (headHitSuccessful)
                {
                    if (hairHitSuccessful)
                    {
                        // When both surfaces are hit, the hit nearer the ray origin wins. Example:
                        // hair at 0.3 and head at 0.5 give squared distances 0.09 and 0.25, so the
                        // hair point is kept.
                        float hairDelta = (hitPos - ray.origin).sqrMagnitude;
                        float headDelta = (headHit.point - ray.origin).sqrMagnitude;
                        if (headDelta < hairDelta)
                        {
                            hitPos = headHit.point;
                        }
                    }
                    else
                    {
                        hitPos = headHit.point;
                    }
                }

                if (headHitSuccessful || hairHitSuccessful)
                {
                    Transform hatModel = FindModelTransform(hatItem.transform);
                    // modelDelta becomes the model-to-marker distance laid along the ray. Example:
                    // distance 0.2, direction (0,-1,0) and hit (0,1.8,0) put the model at
                    // (0,2.0,0) and the marker at (0,1.8,0).
                    Vector3 modelDelta = raycastTrans.position - hatModel.position;
                    modelDelta = ray.direction * modelDelta.magnitude;
                    hatModel.position = hitPos - modelDelta;
                    // The marker is set last so it ends exactly on hitPos, even if moving the
                    // model shifted it.
                    raycastTrans.position = hatModel.position + modelDelta;
                }
                else
                {
                    if(Game.IsDebugBuild)
                        Debug.LogWarning("Raycast didn't hit! " + hatItem.name);
                }
            }
        }

        /// <summary>
        /// Prefers a child named "Model" and otherwise takes the first child. An item with no
        /// children makes GetChild(0) throw.
        /// </summary>
        private Transform FindModelTransform(Transform itemTrans)
        {
            Transform result = itemTrans.FindTransformInChildren("Model");
            if (result == null) result = itemTrans.GetChild(0);
            return result;
        }

        /// <summary>
        /// The head mesh and both pupils are toggled together, so an item in the head slot hides
        /// the whole base face.
        /// </summary>
        private void SetHeadActive(bool active)
        {
            headModel.SetActive(active);
            leftPupil.SetActive(active);
            rightPupil.SetActive(active);
        }

        /// <summary>
        /// Instantiates a second copy of a glove or shoe on the left-side bone. The copy is not
        /// added to equippedItemsVisible.
        /// </summary>
        private void WearMirrorItem(AvatarSlot slot, GameObject itemPrefab)
        {
            // Wear item
            GameObject itemObject = Instantiate(itemPrefab);
            itemObject.SetLayerRecursively(gameObject.layer);

            // A local x scale of -1 reflects the copy across the bone's x axis, turning the
            // right-hand or right-foot item into its left counterpart.
            Vector3 scaleMult = Vector3.one;
            scaleMult.x = -1;

            GameObject itemBone = GetMirrorBone(slot);
            if (itemBone != null)
            {
                itemObject.transform.parent = itemBone.transform;
                itemObject.transform.localPosition = Vector3.zero;
                itemObject.transform.localRotation = Quaternion.identity;
                itemObject.transform.localScale = scaleMult;
            }
        }

        /// <summary>
        /// Brings the hair mesh in line with the hat. With no hat, clipped hair is restored. With a
        /// hat but no hair, or a hat without a "ClipMesh" child, clipping is reset. Otherwise the
        /// hair's first child is clipped by the hat's ClipMesh.
        /// </summary>
        private void CheckHairClipping()
        {
            bool hatEquipped = equippedItemsVisible.ContainsKey(AvatarSlot.hat);
            bool hairEquipped = equippedItemsVisible.ContainsKey(AvatarSlot.hair);

            if (!hatEquipped)
            {
                if (hairEquipped && hairClipper != null && hairClipper.clipped)
                {
                    hairClipper.RestoreMesh();
                }
                return;
            }

            if (!hairEquipped)
            {
                if (hairClipper != null && hairClipper.clipped)
                {
                    hairClipper.ResetHair();
                }
                return;
            }

            WearableItem hat = equippedItemsVisible[AvatarSlot.hat];
            // A hat or hair item with no children leaves the clipper's current state unchanged.
            if (hat.transform.childCount == 0)
                return;
            Transform clipMeshTransform = hat.transform.FindTransformInChildren("ClipMesh");
            if (clipMeshTransform == null)
            {
                if (hairClipper != null && hairClipper.clipped)
                {
                    hairClipper.ResetHair();
                }
                return;
            }

            WearableItem hair = equippedItemsVisible[AvatarSlot.hair];
            if (hair.transform.childCount == 0)
                return;
            if (hairClipper == null)
            {
                hairClipper = gameObject.AddOrGetComponent<HairClipper>();
            }
            // Only the hair item's first child is clipped, so the hair mesh must be that child.
            Transform hairTrans = hair.transform.GetChild(0);
            hairClipper.ClipMesh(clipMeshTransform, hairTrans);
        }

        /// <summary>
        /// Returns the built-in cloth mesh named for the enum value, looked up inside the model on
        /// every call. Unlisted values give null.
        /// </summary>
        internal GameObject GetClothModel(ClothModel itemModel)
        {
            switch (itemModel)
            {
                case ClothModel.DefaultShirt:
                    return modelInstance.transform.FindTransformInChildren("Shirt").gameObject;
                case ClothModel.DefaultDress:
                    return modelInstance.transform.FindTransformInChildren("Dress").gameObject;
                case ClothModel.DefaultHands:
                    return modelInstance.transform.FindTransformInChildren("Hands").gameObject;
                case ClothModel.DefaultPants:
                    return modelInstance.transform.FindTransformInChildren("Pants").gameObject;
                case ClothModel.DefaultFeet:
                    return modelInstance.transform.FindTransformInChildren("Feet").gameObject;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Right-side bones hold gloves and shoes; GetMirrorBone supplies the left ones. Slots not
        /// listed here, such as shirt or pants, go to the root bone.
        /// </summary>
        internal GameObject GetBone(AvatarSlot slot)
        {
            switch (slot)
            {
                case AvatarSlot.hair:
                    return headBone;
                case AvatarSlot.hat:
                    return headBone;
                case AvatarSlot.leftHandItem:
                    return leftHandBone;
                case AvatarSlot.rightHandItem:
                    return rightHandBone;
                case AvatarSlot.gloves:
                    return rightHandBone;
                case AvatarSlot.shoes:
                    return rightFootBone;
                case AvatarSlot.faceItem:
                    return headBone;
                case AvatarSlot.facialHair:
                    return headBone;
                case AvatarSlot.head:
                    return headBone;
                case AvatarSlot.belt:
                    return rootBone;
                default:
                    return rootBone;
            }
        }

        private GameObject GetMirrorBone(AvatarSlot slot)
        {
            switch (slot)
            {
                case AvatarSlot.gloves:
                    return leftHandBone;
                case AvatarSlot.shoes:
                    return leftFootBone;
                default:
                    return rootBone;
            }
        }

        /// <summary>
        /// Sets the head's Girl blend shape to 0 for boy and to 100 for every other gender, and
        /// swaps the head material to match. It then runs any pending item rebuild and recolors.
        /// </summary>
        public void UpdateGender(bool updateColors = true)
        {
            if (!enabled)
            {
                updated |= UpdateType.Gender;
                return;
            }
            SkinnedMeshRenderer headMesh = headModel.GetComponent<SkinnedMeshRenderer>();
            if (avatarCustomization.Gender == Gender.boy)
            {
                headMesh.SetBlendShapeWeight((int)Morphs.Girl, 0);
                headMesh.material = maleHeadMaterial;
            }
            else
            {
                headMesh.SetBlendShapeWeight((int)Morphs.Girl, 100);
                headMesh.material = femaleHeadMaterial;
            }

            // Items here means the Items bit of updated, set by SetupItems or carried in from
            // Awake's Colors (3).
            if ((updated & UpdateType.Items) == UpdateType.Items)
            {
                UpdateItemsAndColors(updateColors);
            }
            if (updateColors)
            {
                UpdateColors();
            }
            updated = UpdateType.None;
        }

        /// <summary>
        /// Recolors skin on every collected renderer, clothes on all but the pants mesh, then hair.
        /// When disabled, it only records a pending bit.
        /// </summary>
        public void UpdateColors(bool updateColors = true)
        {
            if (!enabled)
            {
                updated |= UpdateType.Items;
                return;
            }
            LoadSkinnedMeshRenderers();
            // The same list is passed to both steps. UpdateClothesColor may remove the Pants entry
            // from it, which is why skin color is applied first.
            UpdateSkinColor(renderers);
            UpdateClothesColor(renderers);
            UpdateHairColor();
            updated = UpdateType.None;
        }

        /// <summary>
        /// Hair and facial hair both get avatarCustomization.HairColor through _HairColor on their
        /// first MeshRenderer. An item without a MeshRenderer is skipped.
        /// </summary>
        protected void UpdateHairColor()
        {
            if (equippedItemsVisible.ContainsKey(AvatarSlot.hair))
            {
                WearableItem hairItem = equippedItemsVisible[AvatarSlot.hair];
                Renderer renderer = hairItem.gameObject.GetComponentInChildren<MeshRenderer>();
                if (renderer)
                {
                    SetMaterialColors("_HairColor", avatarCustomization.HairColor, renderer);
                }
            }
            if (equippedItemsVisible.ContainsKey(AvatarSlot.facialHair))
            {
                WearableItem hairItem = equippedItemsVisible[AvatarSlot.facialHair];
                Renderer renderer = hairItem.gameObject.GetComponentInChildren<MeshRenderer>();
                if (renderer)
                {
                    SetMaterialColors("_HairColor", avatarCustomization.HairColor, renderer);
                }
            }
        }

        protected void UpdateSkinColor(List<Renderer> renderersList = null)
        {
            if (renderersList == null) renderersList = LoadSkinnedMeshRenderers();
            SetMaterialColors("_SkinColor", avatarCustomization.SkinColor, renderersList);
        }

        /// <summary>
        /// With pants worn, the "Pants" renderer gets PantsColor and is removed from the list, so
        /// the general clothes color below does not overwrite it. The hat gets the clothes color
        /// through _ItemColor.
        /// </summary>
        protected void UpdateClothesColor(List<Renderer> renderersList = null)
        {
            if (renderersList == null) renderersList = LoadSkinnedMeshRenderers();
            if (equippedItemsVisible.ContainsKey(AvatarSlot.pants))
            {
                for (int i = 0; i < renderersList.Count; i++)
                {
                    if (("Pants") == renderersList[i].name)
                    {
                        UpdatePantsColor(renderersList[i]);
                        renderersList.RemoveAt(i);
                        break;
                    }
                }
            }
            SetMaterialColors("_ClothesColor", avatarCustomization.ClothesColor, renderersList);
            if (equippedItemsVisible.ContainsKey(AvatarSlot.hat))
            {
                WearableItem hat = equippedItemsVisible[AvatarSlot.hat];
                Renderer renderer = hat.gameObject.GetComponentInChildren<Renderer>();
                SetMaterialColors("_ItemColor", avatarCustomization.ClothesColor, renderer);
            }
        }

        protected void UpdatePantsColor(Renderer pantsRenderer = null)
        {
            if (equippedItemsVisible.ContainsKey(AvatarSlot.pants))
            {
                if (pantsRenderer == null)
                {
                    // The name "Pants" matches the cloth mesh that GetClothModel returns for
                    // DefaultPants.
                    pantsRenderer = GetRenderer("Pants");
                }
                if (pantsRenderer != null)
                {
                    SetMaterialColors("_ClothesColor", avatarCustomization.PantsColor, pantsRenderer);
                }
                else
                {
                    Debug.LogWarning("No pants renderer");
                }
            }
        }

        public Animator GetAnimator()
        {
            return animator;
        }

        public GameObject GetHeadModel()
        {
            return headModel;
        }

        /// <summary>
        /// The skin material that NewAvatarResources.ApplyMaterials shares among the new avatar's
        /// heads, ears and body: the first material of the active head.
        /// </summary>
        public Material GetNewAvatarSkinMaterial()
        {
            // Throws if the model has no NewAvatarCustomization. sharedMaterial is read, so no
            // per-renderer material copy is created.
            return modelInstance.GetComponentInChildren<NewAvatarCustomization>().GetActiveHead().GetComponent<Renderer>().sharedMaterial;
        }

        /// <summary>
        /// Assigned in Awake, either found on the model or added to it, and returned by
        /// GetAnimator.
        /// </summary>
        private Animator animator;

        /// <summary>
        /// Linear search by exact object name. It returns the first match, or null if none matches.
        /// </summary>
        private Renderer GetRenderer(string name, List<Renderer> renderersList = null)
        {
            if (renderersList == null) renderersList = LoadSkinnedMeshRenderers();
            for (int i = 0; i < renderersList.Count; i++)
            {
                if (name == renderersList[i].name)
                {
                    return renderersList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Writes through Renderer.material, which gives each renderer its own material copy. A
        /// null list is ignored.
        /// </summary>
        private void SetMaterialColors(string propertyName, Color color, List<Renderer> rendererList)
        {
            if (rendererList != null)
            {
                for (int i = 0; i < rendererList.Count; i++)
                    rendererList[i].material.SetColor(propertyName, color);
            }
        }

        /// <summary>
        /// Skips a missing renderer or material, logging a warning only in debug builds.
        /// </summary>
        private void SetMaterialColors(string propertyName, Color color, Renderer itemRenderer)
        {
            if (itemRenderer == null)
            {
                if (Game.IsDebugBuild)
                    Debug.LogWarning("No renderer");
                return;
            }
            if (itemRenderer.material == null)
            {
                if (Game.IsDebugBuild)
                    Debug.LogWarning("No material in rendeder " + itemRenderer.name);
                return;
            }
            itemRenderer.material.SetColor(propertyName, color);
        }

        /// <summary>
        /// Collects every active Renderer under the avatar, not only skinned ones. Names containing
        /// "eye" or "pupil" (case-sensitive) are dropped, so eyes never receive skin or clothes
        /// colors.
        /// </summary>
        private List<Renderer> LoadSkinnedMeshRenderers()
        {
            GetComponentsInChildren(renderers);
            // The loop runs backwards so RemoveAt does not shift entries that are still to be
            // checked.
            for (int i = renderers.Count - 1; i >= 0; i--)
            {
                Renderer renderer = renderers[i];
                if (renderer.name.Contains("eye") || renderer.name.Contains("pupil"))
                {
                    renderers.RemoveAt(i);
                }
            }
            return renderers;
        }

        /// <summary>
        /// Returns the union of all active renderer bounds under the avatar, worn items included,
        /// with particle renderers left out. Returns an empty bounds at the origin when no renderer
        /// is found.
        /// </summary>
        internal Bounds GetBounds()
        {
            // Store skinned mesh bounds update after item's position changed
            GetComponentsInChildren(renderers);
            if (renderers.Count > 0)
            {
                for (int i = 0; i < renderers.Count; i++)
                {
                    // The exact type is compared, so only ParticleSystemRenderer itself is
                    // dropped. The i-- after RemoveAt rechecks the entry that moved into this
                    // index.
                    if (renderers[i].GetType() == typeof(ParticleSystemRenderer))
                    {
                        renderers.RemoveAt(i);
                        i--;
                    }
                }

                // The first remaining renderer seeds the union and each other renderer widens it.
                Bounds bounds = renderers[0].bounds;
                for (int i = 1; i < renderers.Count; i++)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
                return bounds;
            }
            return default(Bounds);
        }

        // Target indicator looks lighter if calculated from whole model
        internal Bounds GetMinimalBounds()
        {
            // The bounds start from the head bone's renderer. Any part that returned
            // default(Bounds) still puts the origin inside the result.
            Bounds bounds = GetBounds(headBone);
            bounds.Encapsulate(GetBounds(headModel));
            bounds.Encapsulate(GetBounds(leftFootBone));
            bounds.Encapsulate(GetBounds(rightFootBone));
            bounds.Encapsulate(GetBounds(leftHandBone));
            bounds.Encapsulate(GetBounds(rightHandBone));
            bounds.Encapsulate(GetBounds(feetModel));
            bounds.Encapsulate(GetBounds(handsModel));
            return bounds;
        }

        /// <summary>
        /// Uses the first active Renderer on the object or its children. Items parented to a bone
        /// therefore count toward that bone's bounds.
        /// </summary>
        private Bounds GetBounds(GameObject gameObject)
        {
            Renderer renderer = gameObject.GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                return renderer.bounds;
            }
            return default(Bounds);
        }

        /// <summary>
        /// Returns null when nothing is worn at the slot.
        /// </summary>
        public WearableItem GetEquippedVisibleItem(AvatarSlot slot)
        {
            WearableItem equippedItem = null;
            equippedItemsVisible.TryGetValue(slot, out equippedItem);
            return equippedItem;
        }

        /// <summary>
        /// Colors is 3, which holds both the Gender (1) and Items (2) bits. A test of (updated
        /// &amp; Colors) == Colors passes only when both bits are set, and any Colors value also
        /// passes the Gender test.
        /// </summary>
        [Flags]
        protected enum UpdateType
        {
            None = 0,
            Gender = 1,
            Items = 2,
            Colors = 3
        }
    }
}
