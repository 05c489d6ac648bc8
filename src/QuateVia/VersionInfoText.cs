/*
 * Fills the assigned text label once, on start, with the game name, version name, build code and
 * build date from the shared launch and version singletons.
 */
using TMPro;
using UnityEngine;

namespace QuateVia
{
    public class VersionInfoText : MonoBehaviour
    {
        public TextMeshProUGUI versionInfoText;

        void Start()
        {
            var info = VersionInfo.Instance;
            versionInfoText.text = string.Format("{0} {1} | Build ({2}) | {3}", LaunchConfig.Instance.GameName, info.versionName, info.versionCode, info.BuildDateString());
        }
    }
}
