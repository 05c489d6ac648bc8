/*
 * Holds the UI references for one pending-share row: name, info text, share code field and details
 * button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player
{
    public class PendingShareUIEntry : MonoBehaviour
    {
        public TMP_Text shareName;
        public TMP_Text shareInfo;
        public TMP_InputField shareCode;
        [Space]
        public Button detailsButton;
    }

}
