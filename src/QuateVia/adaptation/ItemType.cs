using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Types of objects to create in adaptation.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Implicit values 0 to 7 in declaration order. Reordering changes the numbers. PARSED marks the
        /// word parts that WordFormifyTool reads from a trial.
        /// </summary>
        SELECTION, DISTRACTOR, MODEL, PREVIEW, TEXT, POSTVIEW, INSTRUCTION, PARSED
    }
}
