using System.Collections.Generic;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One round of a mini-game: the items shown (targets, distractors, models, instructions), the
    /// instruction sounds played before it and how it is to be answered.
    /// </summary>
    public class Trial
    {
        public List<TrialItem> Items = new List<TrialItem>();

        public bool practiceTrial;
        public bool IsMultipleChoice;
        /// <summary>
        /// How many times this trial has been (or may be) tried; 0 for a first showing.
        /// </summary>
        public int tryCount;
        public string trialName;
        public ContentType contentType;
        /// <summary>
        /// Trial shown as a demonstration before this one, or null.
        /// </summary>
        public Trial demo;

        public ItemCase ItemCase { get; set; }
        public string TextInstruction { get; set; }

        private List<RandomSound> instructions = new List<RandomSound>();
        /// <summary>
        /// Set by the adaptations that want the correct answer highlighted; no game reads it.
        /// </summary>
        private bool highlightCorrect;
        private string trialFont;

        /// <summary>
        /// The first target item, or null when the trial has none.
        /// </summary>
        public TrialItem firstTarget
        {
            get
            {
                foreach (TrialItem item in Items)
                {
                    if (item.isTarget)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// True when every target shows the same text, so any of them is the same answer.
        /// </summary>
        public bool IdenticalTargetTexts
        {
            get
            {
                string text = null;
                foreach (TrialItem item in GetTargets())
                {
                    if (text == null)
                    {
                        text = item.PlainText;
                    }
                    else if (text != item.PlainText)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void AddItem(TrialItem item)
        {
            Items.Add(item);
        }

        public void AddItems(IEnumerable<TrialItem> items)
        {
            Items.AddRange(items);
        }

        /// <summary>
        /// Whether an item of the trial has this name.
        /// </summary>
        public bool Contains(string itemName)
        {
            foreach (TrialItem item in Items)
            {
                if (item.name == itemName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the target items to result (a new list when null) and returns it.
        /// </summary>
        public List<TrialItem> GetTargets(List<TrialItem> result = null)
        {
            if (result == null)
            {
                result = new List<TrialItem>();
            }
            foreach (TrialItem item in Items)
            {
                if (item.isTarget)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The items to choose from that are not targets. Models, previews, texts and instructions
        /// are neither.
        /// </summary>
        public List<TrialItem> GetDistractors()
        {
            List<TrialItem> result = new List<TrialItem>();
            foreach (TrialItem item in Items)
            {
                if (!item.isTarget && (item.itemType == ItemType.SELECTION || item.itemType == ItemType.DISTRACTOR))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public void AddSoundInstruction(RandomSound sound)
        {
            if (sound != null)
            {
                instructions.Add(sound);
            }
        }

        public void AddSoundInstruction(IList<RandomSound> sounds)
        {
            if (sounds == null)
            {
                return;
            }
            foreach (RandomSound sound in sounds)
            {
                AddSoundInstruction(sound);
            }
        }

        public void RemoveSoundInstructions()
        {
            instructions.Clear();
        }

        public bool HasInstructions()
        {
            return instructions.Count > 0;
        }

        public int GetInstructionCount()
        {
            return instructions.Count;
        }

        public List<RandomSound> GetInstructions()
        {
            return instructions;
        }

        public void SetHighlightCorrect(bool highlight)
        {
            highlightCorrect = highlight;
        }

        public void SetTrialFont(string font)
        {
            trialFont = font;
        }

        public string GetTrialFont()
        {
            return trialFont;
        }

        /// <summary>
        /// A copy with copies of the items and its own instruction list, so changing the copy
        /// leaves this trial as it was.
        /// </summary>
        public Trial Clone()
        {
            Trial copy = (Trial)MemberwiseClone();
            copy.Items = new List<TrialItem>(Items.Count);
            foreach (TrialItem item in Items)
            {
                copy.Items.Add(item.Clone());
            }
            copy.instructions = new List<RandomSound>(instructions);
            return copy;
        }
    }
}
