using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Types of objects to create in adaptation.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Implicit values 0 to 6 in declaration order. Reordering changes the numbers.
        /// </summary>
        SELECTION, DISTRACTOR, MODEL, PREVIEW, TEXT, POSTVIEW, INSTRUCTION
    }
}
