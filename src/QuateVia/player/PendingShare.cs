/*
 * Carries one share offer: who shares it, the target address, its auth code and the shared names.
 */
using System.Collections.Generic;

namespace QuateVia.player
{
    public class PendingShare
    {
        public string sharerName;
        public string targetEmail;
        public string authCode;
        public List<string> groupNames;
        public List<string> playerNames;
    }
}
