/*
 * Fills one row of a list of players that can be adopted. Assigning Player copies the name, a line
 * with the creation date and the ID into the row's UI. It loads the progress overview if the
 * player has none yet, and shows the thumbnail only when one loads.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.player;
using TMPro;
using Localization;

namespace QuateVia.playerregistration
{
    //attach this to the adoptable player entry that is created for the scroll list of adoptable users
    public class AdoptablePlayerEntry : MonoBehaviour
    {
        public RawImage playerImage;
        public TextMeshProUGUI playerName;
        public TextMeshProUGUI playerDescription;
        public Toggle toggle;

        public long PlayerID { get; set; }

        private Player _player;

        public Player Player
        {
            get => _player;

            set
            {
                _player = value;

                // The field is stored before it is read here, so a null value throws after _player
                // has already changed.
                playerName.text = _player.playerName;
                playerDescription.text =
                    Language.Get("playerManager_createdDate", "GraphoUnity") + ": " +
                    _player.createdTimeStamp.ToString("dd.MM.yyyy");
               
                PlayerID = _player.playerID;

                if (_player.progressOverview == null)
                    _player.LoadLocalProgressOverview(true);

                // The image is hidden first, so a row reused for another player does not keep the
                // previous picture when no thumbnail loads.
                playerImage.gameObject.SetActive(false);

                Texture2D playerthumbnail = _player.LoadThumbnail();
                if (playerthumbnail != null)
                {
                    playerImage.texture = playerthumbnail;
                    playerImage.gameObject.SetActive(true);
                }
            }
        }
    }

}
