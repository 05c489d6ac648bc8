/*
 * Serializable treasure contents: a set of fixed cards, a total card count and a money card ID.
 */
using System;
using QuateVia;
using UnityEngine;

namespace QuateVia.treasure
{
    [Serializable]
    public class TreasureContents
    {
        public Card[] predeterminedCards;
        public int totalCards;
        [Tooltip("Money card ID to use, or zero if no money card should be given.")]
        public int moneyCardID = 900802926;
    }
}
