/*
 * Drives a button that moves the stars level selector to the stream before or after the current
 * one. Init runs on every enable and finds the current stream's position. It hides the button when
 * the stream is unknown or has no neighbour in that direction; otherwise it stores the neighbour's
 * name for OnClick and shows it as the label. On the next-stream button, the tutorial arrow
 * appears only while the player has tried no level in that stream and the button is interactable.
 */
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
    public class StreamChangeButton : MonoBehaviour
    {
        public bool previous; /// false if this is next stream button, true if previous stream change button
        public TextMeshProUGUI buttonText;
        private string streamName;
        public GameObject tutorialArrow;

        void OnEnable()
        {
            Init();
        }

        public void Init()
        {
            IList<string> streams = GameLevels.Instance.GetStreamNamesList();
            // IndexOf gives -1 when the current stream name is not in the list, which hides both
            // buttons.
            int streamIndex = streams.IndexOf(StarsLevelSelector.currentStreamName);
            if (streamIndex < 0)
            {
                gameObject.SetActive(false);
                return;
            }
            if (previous)
            {
                if (streamIndex <= 0)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    streamName = streams[streamIndex - 1];
                }
            }
            else
            {
                if (streamIndex >= streams.Count - 1)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    streamName = streams[streamIndex + 1];
                    bool isAnyLevelPlayedInNextStream = false;
                    GameLevelStream stream = GameLevels.Instance.GetStream(streamName);
                    for (int i = 0; i < stream.streamLevels.Count; i++)
                    {
                        if (PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(stream.streamLevels[i].FullName) > 0)
                        {
                            isAnyLevelPlayedInNextStream = true;
                            break;
                        }
                    }
                    tutorialArrow.SetActive(!isAnyLevelPlayedInNextStream && GetComponent<Button>().interactable);
                }
            }
            buttonText.text = streamName;
        }

        /// <summary>
        /// Uses the name stored by the last Init, so Init must have found a neighbouring stream
        /// first.
        /// </summary>
        public void OnClick()
        {
            GameModule.FindModule<StarsLevelSelector>().ShowStreamLevels(GameLevels.Instance.GetStream(streamName));
        }
    }
}
