using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One item of a trial: its name (the key that the knowledge and the logs use), the text shown,
    /// an optional image and the sounds that say it.
    /// </summary>
    public class TrialItem
    {
        /// <summary>
        /// Rich text tags such as &lt;b&gt; or &lt;size=150&gt;, which PlainText leaves out.
        /// </summary>
        private static readonly Regex richTextTag = new Regex("<[^>]*>");

        public string name;
        public ItemType itemType = ItemType.SELECTION;
        public bool canClick = true;
        /// <summary>
        /// Sound name looked up instead of the item's name when set.
        /// </summary>
        public string presetSoundName;
        /// <summary>
        /// Index among the targets in the order the level wrote them; -1 for items that have none.
        /// </summary>
        public int originalIndex = -1;
        /// <summary>
        /// Position of a letter in the word being formed; -1 when the item has no fixed place.
        /// </summary>
        public int indexInWordFormingTarget = -1;
        public Vector2 logicalPosition;

        private bool showItemBackground = true;

        public string RichText { get; set; }
        public string Image { get; set; }
        public string SoundFolder { get; set; }
        public ItemCase ItemCase { get; set; }
        public RandomSound[] ItemSounds { get; set; }

        public virtual bool isTarget { get; set; }

        public TrialItem(string name, string richText, string image = null)
        {
            this.name = name;
            RichText = richText;
            Image = image;
        }

        /// <summary>
        /// The text without rich text tags; null when the item has no text.
        /// </summary>
        public string PlainText
        {
            get { return RichText == null ? null : richTextTag.Replace(RichText, string.Empty); }
        }

        /// <summary>
        /// The name under which answers to this item are logged and sent to the adaptation.
        /// </summary>
        public string loggingName
        {
            get { return name; }
        }

        public bool HasItemSound
        {
            get { return ItemSounds != null && ItemSounds.Length > 0; }
        }

        public RandomSound FirstItemSound
        {
            get { return HasItemSound ? ItemSounds[0] : null; }
        }

        public bool GetShowItemBackground()
        {
            return showItemBackground;
        }

        public void SetShowItemBackground(bool show)
        {
            showItemBackground = show;
        }

        public void SetItemSound(RandomSound[] sounds)
        {
            ItemSounds = sounds;
        }

        /// <summary>
        /// Looks up the item's sound (presetSoundName, else the name) in SoundFolder and keeps it
        /// as the item's only sound. Returns whether one was found; a missing sound leaves the
        /// earlier sounds as they were and is logged when logIfNotFound is set.
        /// </summary>
        public bool InitItemSound(bool logIfNotFound = false)
        {
            string soundName = string.IsNullOrEmpty(presetSoundName) ? name : presetSoundName;
            RandomSound sound = string.IsNullOrEmpty(soundName) ? null : FindItemSound(soundName, SoundFolder);
            if (sound == null)
            {
                if (logIfNotFound)
                {
                    Debug.LogWarning("No sound " + soundName + " in " + SoundFolder);
                }
                return false;
            }
            ItemSounds = new RandomSound[] { sound };
            return true;
        }

        /// <summary>
        /// Finds the sounds named soundName in soundFolder, or in the game's default sound folder
        /// when none is given. Null when there is none.
        /// </summary>
        public static RandomSound FindItemSound(string soundName, string soundFolder = null)
        {
            if (soundFolder == null)
            {
                soundFolder = GameSettings.defaultSoundFolder;
            }
            return ResourceList.Instance.GetRandomSound(soundFolder, soundName);
        }

        /// <summary>
        /// Takes the image of the item's name from imageFolder when there is one; otherwise Image
        /// stays as it was.
        /// </summary>
        public void FindImage(string imageFolder)
        {
            string found = ResourceList.Instance.FindImage(imageFolder, name);
            if (found != null)
            {
                Image = found;
            }
        }

        /// <summary>
        /// Turns the parts of the text written in square brackets into bold rich text, e.g.
        /// "c[a]t" into "c&lt;b&gt;a&lt;/b&gt;t".
        /// </summary>
        public void ParseHighlight()
        {
            if (RichText == null)
            {
                return;
            }
            RichText = Regex.Replace(RichText, @"\[([^\]]*)\]", "<b>$1</b>");
        }

        /// <summary>
        /// The text size at which the longest item's text fits an item of itemSize in font.
        /// </summary>
        public static float GetItemTextSize(IList<TrialItem> items, string font, float itemSize)
        {
            List<string> texts = new List<string>(items.Count);
            foreach (TrialItem item in items)
            {
                texts.Add(item == null ? null : item.PlainText);
            }
            return TextRenderer.GetTextSize(itemSize, texts, font);
        }

        public TrialItem Clone()
        {
            return (TrialItem)MemberwiseClone();
        }

        public override string ToString()
        {
            return name;
        }
    }
}
