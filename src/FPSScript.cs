/*
 * Averages the per-frame FPS over updateInterval seconds and publishes it as Fps and as a
 * one-decimal string, setting Updated each time.
 */
using UnityEngine;

public class FPSScript : MonoBehaviour
{
	private float accum;
	private int frames;

	private float timeleft;

	public float updateInterval = 0.5f;

	public float Fps { get; private set; }

	public string FpsStr { get; private set; }

	public bool Updated { get; set; }

	private void OnEnable()
	{
		this.timeleft = this.updateInterval;
		Updated = true;
	}

	private void Update()
	{
		timeleft -= Time.deltaTime;
		// deltaTime is scaled, so multiplying by timeScale gives real FPS. At 60 real fps with
		// timeScale 0.5, the frame adds 0.5/(1/120) = 60.
		accum += Time.timeScale/Time.deltaTime;
		++frames;

		if (timeleft <= 0.0)
		{
			Updated = true;

			Fps = (accum/frames);
			FpsStr = Fps.ToString("0.0");

			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}
}
