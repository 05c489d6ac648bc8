/*
 * Fills one stream entry in the star level selector and opens that stream when it is clicked.
 * SetStream takes the stream, its lock state and an optional shared pulse animation. A locked
 * stream hides its details. An unlocked stream shows progress, star totals and the perfect and
 * passed markers, all read from the current player's played levels, and reports through
 * streamPassed whether it counts as passed. SelectStream uses the stored stream, so SetStream must
 * run first.
 */
using QuateVia.levels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
  public class StarsStreamButton : MonoBehaviour
  {
    public TextMeshProUGUI streamName;
    public TextMeshProUGUI streamDescription;
    public GameObject starsPanel;
    public TextMeshProUGUI starCount;
    public Slider progressBar;
    public GameObject lockImage;
    public Button button;
    public Image image;
    public StreamStatsButton streamStatsButton;
    public GameObject perfectGlow;
    public GameObject passedMark;

    [Header("Stars")]
    public Image star;
    public Color allStarsColor;
    public Color greydStarColor;
    public GameObject starGlow;

    GameLevelStream stream;

    public void SetStream(GameLevelStream stream, bool locked, PulseAnimationSynched pulse, out bool streamPassed)
    {
      this.stream = stream;
      streamName.text = stream.streamName;

      if (locked)
      {
        lockImage.gameObject.SetActive(true);
        button.interactable = false;

        streamDescription.gameObject.SetActive(false);
        progressBar.gameObject.SetActive(false);
        starsPanel.gameObject.SetActive(false);
        // An out parameter must be assigned on every path, so the locked case reports the stream
        // as not passed.
        streamPassed = false;

        streamStatsButton.gameObject.SetActive(false);

        perfectGlow.SetActive(false);
        passedMark.SetActive(false);
      }
      else
      {
        lockImage.gameObject.SetActive(false);
        button.interactable = true;

        if (stream.description != null)
        {
          streamDescription.text = stream.description;
          streamDescription.gameObject.SetActive(true);
        }
        else
        {
          streamDescription.gameObject.SetActive(false);
        }

        Analysis.PlayedLevels playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;

        int nextLevelIndex = playedLevels.NextLevelIndex(stream);
        // The stream counts as reached when the next level index equals the level count. With 4
        // levels, an index of 4 gives true and a full bar, and an index of 2 gives false and a bar
        // of 0.5.
        streamPassed = (nextLevelIndex == stream.streamLevels.Count);
        float value = (float)nextLevelIndex / (float)stream.streamLevels.Count;
        progressBar.value = value;
        progressBar.gameObject.SetActive(true);

        int starsRequiredForPass = game.GameSettings.levelSelection.streamAdvanceRequirement;

        starsPanel.gameObject.SetActive(true);
        int totalStars = 0;
        int maxStars = 0;
        for (int i = 0; i < stream.streamLevels.Count; i++)
        {
          GameLevel level = stream.streamLevels[i];
          Analysis.LevelStars starsResult = playedLevels.GetLevelStars(level);

          totalStars += starsResult.stars;
          maxStars += starsResult.maxStars;


          if (streamPassed)
          {
            // Only levels that can award more than one star must meet the required count, so a
            // stream that passed on progress can still drop to not passed here.
            if (starsResult.maxStars > 1 && starsResult.stars < starsRequiredForPass)
            {
              streamPassed = false;
            }
          }
        }

        // The glow is shown only when a pulse is given to animate it; without a pulse, no perfect
        // glow appears even when every star is earned.
        if ((totalStars >= maxStars) && (pulse != null))
        {
          perfectGlow.SetActive(true);
          starGlow.SetActive(true);
          pulse.AddTarget(starGlow.transform);
        }
        else
        {
          perfectGlow.SetActive(false);
          starGlow.SetActive(false);
        }

        passedMark.SetActive(streamPassed);

        if (totalStars < maxStars)
        {
          star.color = greydStarColor;
          // Only the earned count is greyed, through rich text, as in 7 / 12.
          starCount.text = string.Format("<color=#A8A8A8>{0}</color> / {1}", totalStars, maxStars);
        }
        else
        {
          star.color = allStarsColor;
          starCount.text = string.Format("{0} / {1}", totalStars, maxStars);
        }

        streamStatsButton.gameObject.SetActive(true);
        streamStatsButton.stream = stream;
      }
    }

    public void SelectStream()
    {
      sound.SoundEngine.Instance.PlayClickEffect();
      StarsLevelSelector selector = GameModule.FindModule<StarsLevelSelector>();
      selector.ShowStreamLevels(stream.DeepCopy());
    }
  }
}
