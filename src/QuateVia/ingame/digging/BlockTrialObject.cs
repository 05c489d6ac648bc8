using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class BlockTrialObject : TrialObject
    {
        private bool _grayOut;

        /// <summary>
        /// The item block the item should be hidden in.
        /// </summary>
        public ItemBlock Block
        {
            get; set;
        }

        /// <summary>
        /// Determines if the text should be grayed out
        /// </summary>
        public bool GrayOutText
        {
            get
            {
                return _grayOut;
            }
            set
            {
                // Setting the same value again touches neither the text nor the block.
                if (_grayOut != value)
                {
                    _grayOut = value;
                    text.color = value ? Color.gray : Color.white;
                    if (Block != null)
                    {
                        // Graying out the text deactivates the linked item block, and clearing it
                        // reactivates the block.
                        Block.IsActive = !value;
                    }
                }
            }
        }

        /// <summary>
        /// This makes the item block inactive as default.
        /// </summary>
        public override void ResetTrialObject()
        {
            base.ResetTrialObject();
            if (Block != null)
            {
                Block.IsActive = false;
            }
            // Block is cleared before GrayOutText is reset, so that reset changes only the text
            // color, not the old block.
            Block = null;
            GrayOutText = false;
        }
    }
}
