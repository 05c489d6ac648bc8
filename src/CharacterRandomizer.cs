/*
 * Groups every wearable prefab by its avatar slot and splits the colour catalogue into clothes and
 * hair palettes in Start. Randomize then rerolls two NPC avatars' gender, colours, skin tone and
 * equipped items from those tables. Update holds both avatars at full happiness every frame.
 * TakeScreenshot writes numbered PNG captures, with numbering that starts from the count of files
 * already in the folder. Start must run before Randomize or TakeScreenshot, because it fills the
 * slot table, the palettes and the file index.
 */
using QuateVia.avatar;
using QuateVia.game;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CharacterRandomizer : MonoBehaviour
{
    public NPCAvatar avatar1;
    public NPCAvatar avatar2;

    private AvatarSlot[] slotValues;
    /// <summary>
    /// Maps each slot to every prefab whose WearableItem component names that slot; it is built
    /// once in Start.
    /// </summary>
    private Dictionary<AvatarSlot, List<GameObject>> slotItems;

    private List<int> itemIDs = new List<int>();

    private string folder = "D:/GG_Screens";
    private string filename = "screen_{0}.png";
    /// <summary>
    /// The next number substituted into filename. Start seeds it and TakeScreenshot advances it.
    /// </summary>
    private int fileIndex;

    public Texture2D skinColorTex;

    private List<ColorCardInfo> clothesColors = new List<ColorCardInfo>();
    private List<ColorCardInfo> hairColors = new List<ColorCardInfo>();

    public void Start()
    {
        WearableItems.ForceInit();
        itemIDs.AddRange(WearableItems.Instance.prefabsMap.Keys);

        slotItems = new Dictionary<AvatarSlot, List<GameObject>>();
        foreach(int id in itemIDs)
        {
            GameObject obj = WearableItems.Instance.GetPrefab(id);
            QuateVia.avatar.items.WearableItem item = obj.GetComponent<QuateVia.avatar.items.WearableItem>();

            if(!slotItems.ContainsKey(item.slot))
            {
                slotItems[item.slot] = new List<GameObject>();
            }
            slotItems[item.slot].Add(obj);
        }

        // Caches all AvatarSlot values so Randomize can walk the slots in the enum's declared
        // order.
        slotValues = (AvatarSlot[]) System.Enum.GetValues(typeof(AvatarSlot));


        // Only Clothes entries count as clothes colours; every other colour type goes
        // to the hair list.
        foreach (ColorCardInfo info in ColorsMap.Instance.GetColors())
        {
            if(info.colorType == ColorUnlockType.Clothes)
            {
                clothesColors.Add(info);
            }
            else
            {
                hairColors.Add(info);
            }
        }

        // Counts every file already in the folder, whatever its name. With 3 files present, the
        // first capture tries screen_3.png.
        fileIndex = Directory.GetFiles(folder).Length;
    }

    /// <summary>
    /// Clears the avatar and picks a gender with even odds. Clothes and pants colours are drawn
    /// independently from the clothes palette, and hair colour from the hair palette. It then
    /// visits each slot and may equip a random prefab from that slot's list.
    /// </summary>
    private void Randomize(NPCAvatar avatar)
    {
        avatar.ClearEquippedItems();

        avatar.npcAvatarSettings.Gender = Random.value > 0.5f ? QuateVia.player.Gender.boy : QuateVia.player.Gender.girl;
        avatar.npcAvatarSettings.ClothesColor = clothesColors[Random.Range(0, clothesColors.Count)].colorARGB.ARGBUIntToColor();
        avatar.npcAvatarSettings.PantsColor = clothesColors[Random.Range(0, clothesColors.Count)].colorARGB.ARGBUIntToColor();
        avatar.npcAvatarSettings.HairColor = hairColors[Random.Range(0, hairColors.Count)].colorARGB.ARGBUIntToColor();

        // Samples the texture's horizontal midline with x in [5, width - 5), which leaves a
        // 5-pixel margin on each side. A 100-pixel-wide texture gives x from 5 to 94.
        avatar.npcAvatarSettings.SkinColor = skinColorTex.GetPixel(Random.Range(5, skinColorTex.width - 5), skinColorTex.height / 2);

        foreach(AvatarSlot slot in slotValues)
        {
            if(slot == AvatarSlot.facialHair && avatar.npcAvatarSettings.Gender == QuateVia.player.Gender.girl)
            {
                continue;
            }
            // A slot gets an item about 80% of the time. The head slot must also pass a second
            // roll above 0.9, so it is filled only about 8% of the time.
            if(Random.value <= 0.8f)
            {
                if (slot != AvatarSlot.head || Random.value > 0.9f)
                {
                    GameObject item = slotItems[slot][Random.Range(0, slotItems[slot].Count)];
                    Debug.Log(slot + " : " + item.name);
                    avatar.WearItem(item, false, true);
                }
            }

            avatar.WearDefaultItems(true);
        }
    }

    public void Randomize()
    {
        Randomize(avatar1);
        Randomize(avatar2);
    }

    private void Update()
    {
        avatar1.GetComponent<AvatarExpressions>().Happiness = 1f;
        avatar2.GetComponent<AvatarExpressions>().Happiness = 1f;
    }

    public void TakeScreenshot()
    {
        // The index is used and then incremented. The loop skips names that already exist, so
        // afterwards fileIndex is one past the number of the file just written.
        string path = Path.Combine(folder, string.Format(filename, fileIndex++));
        while (File.Exists(path))
        {
            path = Path.Combine(folder, string.Format(filename, fileIndex++));
        }
        ScreenCapture.CaptureScreenshot(path);
        Debug.Log("ScreenShot saved to " + path);
    }
}
