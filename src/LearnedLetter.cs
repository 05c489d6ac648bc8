/*
 * Drives one clickable letter tile: the screen sets target values through the public and internal
 * methods, and Update eases the tile's scale, background colour and known-highlight alpha toward
 * them every frame. init builds the tile's TrialItem and must run before PlaySound, which plays
 * the letter's first sound and reports the click back to the owning LearnedLettersScreen. Start
 * captures the prefab's scale, and all later scaling multiplies that value, so scale changes stay
 * relative to it.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

public class LearnedLetter : MonoBehaviour
{
    public static Color highlightedKnownColorStatic = new Color(1f, 1f, 1f, 1f);
    public static Color highlightedColorStatic = new Color(1f, 1f, 1f, 0.5f);
    public static Color normalColor = new Color(0.8f, 0.8f, 0.8f, 0.9f);
    public static Color warningColor = new Color(1f, 0.2f, 0.2f, 1f);

    public TrialItem item;

    private float targetScale = 1f;
    private float currentScale = 1f;
    private Vector3 originalScale;
    private float ChangeSpeed = 4f;
    private LearnedLettersScreen module;

    public UnityEngine.UI.Image background;
    public UnityEngine.UI.Image knownHighlight;
    public GameObject warningSign;
    public GameObject potion;

    public Color targetColor = new Color(1f, 1f, 1f, 1f);
    public Color highlightedColor = new Color(1f, 1f, 1f, 1f);
    private float highlightAlpha = 1;

    // Start is called before the first frame update
    void Start()
    {
        originalScale = transform.localScale;
        potion.SetActive(false);
    }



    // Update is called once per frame
    void Update()
    {
        // Scaling stops once within 0.01 of the target, so an idle tile does not rewrite its
        // transform each frame; at 60 fps the lerp factor is about 0.067, so going from 1 to 1.2
        // first moves to about 1.013.
        if (Mathf.Abs(targetScale - currentScale) > 0.01f)
        {
            currentScale = Mathf.Lerp(currentScale, targetScale, Time.deltaTime * ChangeSpeed);
            transform.localScale = originalScale * currentScale;
        }

        // The background colour is eased unconditionally, so any change to targetColor shows up
        // gradually over the following frames.
        background.color = Color.Lerp(background.color, targetColor, Time.deltaTime * ChangeSpeed);

        if(knownHighlight.gameObject.activeInHierarchy)
        {
            // Only the alpha channel is eased, so the highlight keeps its own RGB.
            var tmp = knownHighlight.color;
            tmp.a = highlightAlpha;
            knownHighlight.color = Color.Lerp(knownHighlight.color, tmp, Time.deltaTime * ChangeSpeed);
        }
    }

    internal void init(string letter, string soundFolder1, string soundFolder2, LearnedLettersScreen module)
    {
        item = new TrialItem(letter, letter);
        item.SoundFolder = soundFolder1;
        // If the first folder gives no sound, the item is reloaded from the second folder with the
        // flag set.
        var succ = item.InitItemSound();
        if (!succ)
        {
            item.SoundFolder = soundFolder2;
            item.InitItemSound(true);
        }
        this.module = module;
        
    }

    public void PlaySound()
    {
        SoundEngine.Instance.LoadAndPlay(item.FirstItemSound);
        // module is null until init runs, so PlaySound relies on init having been called.
        module.LetterClicked(this);
    }

    public void ReturnToNormal()
    {
        targetScale = 1f;
        // The scale snaps back at once rather than easing, and the colour is left to the screen,
        // which calls ResumeDistractor.
        transform.localScale = originalScale;
        highlightAlpha = 1f;
    }

    public void Highlight()
    {
        targetScale = 1.2f;
        targetColor = highlightedKnownColorStatic;
        highlightAlpha = 1f;
    }

    internal void SetDistractorMode(float RedColorStrength)
    {
        // Color.Lerp clamps the strength to 0..1; at 0.5 the target is (0.9, 0.5, 0.5, 0.95).
        this.targetColor = Color.Lerp(normalColor, warningColor, RedColorStrength);
        this.highlightAlpha = 0.2f;
    }

    internal void ResumeDistractor()
    {
        // Returns to the colour last chosen by MarkAsKnown.
        this.targetColor = highlightedColor;
        this.highlightAlpha = 1f;
    }

    internal void ShowPotion()
    {
        if (this.potion != null)
            this.potion.SetActive(true);
    }

    internal void MarkAsKnown(bool value)
    {
        knownHighlight.gameObject.SetActive(value);
        if(value)
        {
            // Stored in highlightedColor so that later ResumeDistractor calls restore the same
            // known or unknown look.
            highlightedColor = highlightedKnownColorStatic;
        } else
        {
            highlightedColor = highlightedColorStatic;
        }
        targetColor = highlightedColor;
    }

    internal void MarkAsProblematic(float amount)
    {
        // Amounts below 0.1 hide the sign and zero its scale.
        if(amount < 0.1f)
        {
            this.warningSign.SetActive(false);
            warningSign.transform.localScale = new Vector3(0, 0, 0);
            return;
        }

        this.warningSign.SetActive(true);

        // An amount of 0.1 gives a scale of 0.32 and 1.0 gives 1.04, so even a barely visible
        // warning stays readable.
        float adjAmount = (amount + 0.3f) * 0.8f;

        warningSign.transform.localScale = new Vector3(adjAmount, adjAmount, adjAmount);
    }
}
