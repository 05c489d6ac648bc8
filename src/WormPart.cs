/*
 * Drives one segment of a chained worm. A part with a Target eases toward that part's position and
 * fin rotation on each UpdatePart call; a part without one acts as the head and runs its own
 * pulsing scale and glow clock. When the worm's Progress changes, the part recolors its fins,
 * picks sprites and recomputes its scales. Glow passes down the chain because each follower copies
 * its target's counter minus 0.5.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class WormPart : MonoBehaviour
{
    public int PartId { get; internal set; }
    public Worm worm;
    /// <summary>
    /// The part this one follows; null makes this part behave as the head in UpdatePart.
    /// </summary>
    public WormPart Target { get; internal set; }

    Vector3 oldPosition;
    protected float radius;
    float scaleTimer;
    float finScale;
    float baseScale;
    float finsGrowth;
    float glowCounter;

    public GameObject fins;
    public Sprite[] finSprites;
    /// <summary>
    /// Rows are chosen by progress modulo the row count, and only the first column is read.
    /// </summary>
    readonly int[,] colors = { { 0xc9ebca, 0xc9ebd7 }, { 0xefbfee, 0xdabfef }, { 0xefcabf, 0xefbfc6 }, { 0xbfd5ef, 0xbfc6ef }, { 0xefefbf, 0xefe7bf } };
    /// <summary>
    /// Starts at -1 so that the first worm progress differing from it triggers the setup in
    /// UpdatePart.
    /// </summary>
    int myProgress = -1;
    Color progressColor = Color.white;
    SpriteRenderer finsRenderer;
    Transform finsTrans;

    public Sprite[] tailSprites;

    public SpriteRenderer wormPartRenderer { get; private set; }
    Transform tr;

    public bool ShowFins
    {
        get
        {
            return finsRenderer.enabled;
        }
        set
        {
            finsRenderer.enabled = value;
        }
    }
    public float Radius
    {
        get
        {
            if (wormPartRenderer == null) return 0;
            return wormPartRenderer.bounds.extents.x;
        }
    }

    public static Color CreateColor(int rgb)
    {
        // Unpacks a 0xRRGGBB integer into opaque bytes; for example, 0x102030 gives red 16, green
        // 32 and blue 48.
        return new Color32()
        {
            r = (byte)((rgb >> 16) & 0xFF),
            g = (byte)((rgb >> 8) & 0xFF),
            b = (byte)((rgb) & 0xFF),
            a = 255
        };
    }

    public float followingSpeed = 75, turnSpeed = 360;

    void Awake()
    {
        wormPartRenderer = GetComponent<SpriteRenderer>();
        finsRenderer = fins.GetComponent<SpriteRenderer>();
        finsTrans = fins.transform;
        tr = gameObject.transform;
        ShowFins = false;
        // Until progress is first applied, a negative finsGrowth keeps the fins at the 0.001
        // placeholder scale.
        if (PartId % 2 == 1) finsGrowth = -1.5f;
        else finsGrowth = -2f;
    }

    protected void UpdatePosition(float deltaTime)
    {
        if (Target != null)
        {
            float f = 1;
            if (worm && worm.State == Worm.WormState.EATING)
            {
                f = 2;
            }
            Vector3 oldPosition = tr.position;
            // f appears twice, so eating quadruples the follow rate: with followingSpeed 75 at
            // 0.016 seconds per frame, the fraction is 0.09 per frame, or 0.36 while eating.
            Vector3 wantedPosition = Vector3.Lerp(oldPosition, Target.tr.position, f * Time.deltaTime * followingSpeed * .075f * f);
            tr.position = new Vector3(wantedPosition.x, wantedPosition.y, oldPosition.z);
            finsTrans.localRotation = Quaternion.Slerp(finsTrans.localRotation, Target.finsTrans.rotation, turnSpeed * Time.deltaTime * .0075f * f);
        }
    }

    public void TurnTowards(Vector3 direction, float turnSpeed)
    {
        float degZ = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Rotates by at most turnSpeed degrees per call, along the shorter direction around the
        // circle.
        float angle = Mathf.MoveTowardsAngle(finsTrans.eulerAngles.z, degZ, turnSpeed);

        finsTrans.eulerAngles = new Vector3(0, 0, angle);
    }

    public void UpdatePart(float deltaTime, WormPart rootPart, int index, int numParts)
    {
        if (worm && worm.Progress != myProgress)
        {
            myProgress = worm.Progress;
            int colorInd = worm.Progress % colors.GetLength(0);
            if (Target != null)
            {
                // Every part whose PartId + 1 is a multiple of 5 gets the second fin sprite.
                finsRenderer.sprite = finSprites[(PartId + 1) % 5 == 0 ? 1 : 0];
            }
            finsRenderer.color = progressColor = CreateColor(colors[colorInd, 0]);


            wormPartRenderer.sprite = tailSprites[index % tailSprites.Length];
            baseScale = PartId < 0 ? 1 : 0.9f + Mathf.Sin(1.5f * (PartId + 1)) * .1f;
            finScale = PartId < 0 ? 1 : 0.75f + Mathf.Sin(1.5f * (PartId + 1)) * .25f;
            // Fins grow one hundredth per progress step past the part's id, capped at 1; for
            // example, progress 10 at id 3 gives 0.07.
            finsGrowth = Mathf.Min((myProgress - PartId) * 0.01f, 1f);
            if (finsGrowth > 0 && !ShowFins)
                ShowFins = true;
        }
        UpdatePosition(deltaTime);

        float glowQuantity = Mathf.Sin(glowCounter);
        // Alpha swings between 0.25 and 1.25 and is clamped to 1; brightness stays between 0.75
        // and 1.
        float alpha = Mathf.Clamp(0.75f + glowQuantity * 0.5f, 0, 1);
        float clr = Mathf.Clamp(1f + glowQuantity * 0.25f, 0, 1);

        finsRenderer.color = progressColor * new Color(clr, clr, clr, alpha);
        if (Target)
        {
            float numF = numParts;
            // Followers shrink toward the tail, from 0.9 of the root's scale at id 0 toward 0.2 at
            // the last part.
            float sc = rootPart.transform.lossyScale.y * (.9f - PartId / numF * .7f);
            fins.SetScale(finsGrowth > 0 ? (finScale * finsGrowth) * 1.1f : 0.001f);
            clr = 1f - PartId / numF * .35f;
            wormPartRenderer.color = new Color(clr, clr, 1f, 1f);
            gameObject.SetScale(baseScale * sc);
            glowCounter = Target.glowCounter - .5f;
        }
        else
        {
            glowCounter += 6f * Time.deltaTime;

            scaleTimer += .002f * 1000 * deltaTime;

            float sn = 1.05f + Mathf.Sin(scaleTimer) * .05f;
            gameObject.SetScale(sn);
            // The head pulses between scales 1.0 and 1.1; its fins are divided by that pulse so
            // they keep a steady size.
            fins.SetScale(finsGrowth > 0 ? (1f / sn) * finsGrowth * 1.4f : 0.001f);
        }
    }
}
