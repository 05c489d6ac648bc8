/*
 * Animates a Light. Its colour blends from prevColor to nextColor over colorChangeTime seconds
 * before a new target is drawn, its intensity pulses on a sine wave, and the object spins at a
 * rate driven by the running time.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightUpdater : MonoBehaviour
{

    private Light _light;

    private Transform _transform;

    private Color prevColor;
    private Color nextColor;
    private float timer;

    public float colorChangeTime = 0.5f;

    [SerializeField]
    private Color[] colors = new Color[] { Color.red, Color.green, Color.blue };

    private void Awake()
    {
        _transform = transform;
        _light = GetComponent<Light>();

        // Seeds nextColor so that ChooseColors can move it into prevColor before drawing a new
        // target.
        nextColor = colors[UnityEngine.Random.Range(0, colors.Length)];
        ChooseColors();

        timer = 0;
    }

    private void ChooseColors()
    {
        prevColor = nextColor;
        // Makes up to 10 draws looking for a colour that is not CloseEnough to the previous one at
        // tolerance 0.1. If every draw is close, the last one is kept.
        for(int i=0; i < 10; ++i)
        {
            nextColor = colors[UnityEngine.Random.Range(0, colors.Length)];
            if(!nextColor.CloseEnough(prevColor, 0.1f))
            {
                break;
            }
        }
    }

    private void Update ()
    {
        _light.color = Color.Lerp(prevColor, nextColor, (timer / colorChangeTime));
        // The sine ranges from -1 to 1, so intensity swings between 0.5 and 2.5 with a period of π
        // seconds.
        _light.intensity = (Mathf.Sin(Time.time * 2) + 1.5f);

        timer += Time.deltaTime;
        if(timer > colorChangeTime)
        {
            timer = 0;
            ChooseColors();
        }

        // Built from absolute time rather than accumulated each frame: 80 degrees per second about
        // x and 60 about y.
        _transform.localRotation = Quaternion.Euler(Time.time * 80, Time.time * 60, 0);
    }
}
