/*
 * A Unity UI row that shows one saved login and lets the user select it through a toggle.
 * Assigning savedLogin fills the five text fields from the record and clears the toggle, while
 * selected reads and writes that same toggle. The setter needs LaunchConfig.Instance to exist,
 * because it reads the date pattern from it.
 */
using static QuateVia.connection.AuthServer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.ui.menus
{
    public class SavedLoginEntry : MonoBehaviour
    {
        [SerializeField]
        public Toggle toggle;

        [SerializeField]
        private TMP_Text deviceName;

        [SerializeField]
        private TMP_Text loginInfo;

        [SerializeField]
        private TMP_Text location;

        [SerializeField]
        private TMP_Text loginDate;

        [SerializeField]
        private TMP_Text accessedDate;

        private SavedLogin _savedLogin;

        public SavedLogin savedLogin
        {
            get { return _savedLogin; }
            set
            {
                string datePattern = LaunchConfig.Instance.ShortDatePattern;

                _savedLogin = value;
                // The value is dereferenced here without a null check, so assigning null throws
                // before any field is updated.
                deviceName.text = _savedLogin.deviceName;
                if (!string.IsNullOrEmpty(_savedLogin.loginInfo))
                {
                    loginInfo.text = _savedLogin.loginInfo;
                }
                else
                {
                    loginInfo.text = "-";
                }

                if (!string.IsNullOrEmpty(_savedLogin.location))
                {
                    location.text = _savedLogin.location;
                }
                else
                {
                    location.text = "-";
                }

                // Years before 2015, such as a default DateTime (year 1), show "-". A login at
                // 14:05 shows the date in the configured pattern followed by " - 14:05".
                if (_savedLogin.loginDate.Year >= 2015)
                {
                    loginDate.text = _savedLogin.loginDate.ToString(datePattern) + " - " +
                                     _savedLogin.loginDate.ToString("HH:mm");
                }
                else
                {
                    loginDate.text = "-";
                }

                if (_savedLogin.lastAccessDate.Year >= 2015)
                {
                    accessedDate.text = _savedLogin.lastAccessDate.ToString(datePattern) + " - " +
                                        _savedLogin.lastAccessDate.ToString("HH:mm");
                }
                else
                {
                    accessedDate.text = "-";
                }

                // Every new record starts unselected, so a reused row does not keep the tick from
                // its previous record.
                toggle.isOn = false;
            }
        }

        public bool selected
        {
            get
            {
                return toggle.isOn;
            }

            set { toggle.isOn = value; }
        }
    }
}
