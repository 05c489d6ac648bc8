/*
 * Pairs a level name with its previous best result record.
 */
using UnityEngine;
using QuateVia.Protobuf.Player;

namespace QuateVia.ingame
{
    public class LastFinishedLevelInfo
    {
        public ProtoPlayedLevelResult previousBestResult;
        public string levelName;
    }
}
