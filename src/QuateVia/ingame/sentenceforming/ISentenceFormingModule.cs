/*
 * Sentence forming module contract with one method that sets up word holders.
 */
using UnityEngine;
using QuateVia.adaptation;
using UnityEngine.Events;
using QuateVia.sound;
using QuateVia.ingame;

namespace QuateVia.ingame.sentenceforming
{
    public interface ISentenceFormingModule
    {
        void SetupWordHolders();
    }
}
