/*
 * Runs a three-step countdown. Activate shows the object at 3 with a full fill image and restarts
 * the timer. Then, on each frame where the game is neither exited nor paused, Update drains the
 * timer and counts down through 2 and 1, playing a tick and a shrink-then-reset pulse on each
 * number. It hides the object once the timer drops below zero.
 */
using QuateVia;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simple countdown used in various games.
/// </summary>
public class Countdown : MonoBehaviour
{
    [SerializeField]
    private Image countdownImage;
    [SerializeField]
    private TMP_Text countdownText;
    [SerializeField]
    private AudioClip countdownTickSound;
    public float countdownTime = 1.5f;

    private float countdownTimer;
    private const int COUNTDOWN_NUM = 3;
    private int countdownPreviousNumber;

    public void Activate(bool playSound = true)
    {
        gameObject.SetActive(true);

        countdownText.SetText("{0}", COUNTDOWN_NUM);
        countdownText.transform.localScale = Vector3.one;
        countdownImage.fillAmount = 1;
        countdownTimer = countdownTime;
        countdownPreviousNumber = COUNTDOWN_NUM;

        if (playSound)
        {
            PlayCountdownTick();
        }
    }

	private void Update ()
    {
        if(!QuateVia.Game.Exited && !QuateVia.Game.Paused)
        {
            countdownTimer -= Time.deltaTime;
            // Deactivating the object stops Update, so the countdown stays hidden until Activate
            // is called again.
            if (countdownTimer < 0)
            {
                gameObject.SetActive(false);
                return;
            }
            var ratio = countdownTimer / countdownTime;
            countdownImage.fillAmount = ratio;
            var f = ratio * COUNTDOWN_NUM;
            // With countdownTime 1.5 and 0.6 s elapsed, ratio is 0.6, f is 1.8 and i is 2. The
            // tick plays each time i falls, at ratio 2/3 and 1/3.
            var i = Mathf.CeilToInt(f);
            if (i < countdownPreviousNumber)
            {
                PlayCountdownTick();
            }
            countdownPreviousNumber = i;
            // i - f grows from 0 toward 1 while a number is shown, so the text shrinks from full
            // size toward 0.3 and snaps back to 1 at the next number; f = 1.8 gives 0.86.
            var t = Mathf.Lerp(1, .3f, i - f);
            countdownText.transform.localScale = new Vector3(t, t, t);
            countdownText.SetText("{0}", i);
        }
	}

    private void PlayCountdownTick()
    {
        if (countdownTickSound != null && SoundEngine.HasInstance)
        {
            SoundEngine.Instance.Play(countdownTickSound);
        }
    }
}
