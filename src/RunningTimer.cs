/*
 * A stopwatch shown as minutes:seconds.hundredths in a TMP label. Start disables the component, so
 * Update counts only after StartTimer; StopTimer pauses and ResetTimer zeroes. Time advances by
 * the frame delta or by CustomDeltaTime, which defaults to 1/60. The text is written into a reused
 * char buffer instead of building a new string each frame.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class RunningTimer : MonoBehaviour
{
	public float CustomDeltaTime
	{
		get
		{
			return this._customDT;
		}
		set
		{
			this._customDT = value;
		}
	}

	private void Start()
	{
		// Nine characters fit the widest output, 999:59.99.
		this.buf = new char[9];
		base.enabled = false;
		this.ResetTimer();
	}

	[ContextMenu("Start timer")]
	public void StartTimer()
	{
		base.enabled = true;
	}

	[ContextMenu("Stop timer")]
	public void StopTimer()
	{
		base.enabled = false;
	}

	[ContextMenu("Reset timer")]
	public void ResetTimer()
	{
		this.timer = 0f;
		this.UpdateText();
	}

	private void Update()
	{
		if (!this.useCustomDeltaTime)
		{
			this.timer += Time.deltaTime;
		}
		else
		{
			this.timer += this.CustomDeltaTime;
		}
		this.UpdateText();
	}

	private void UpdateText()
	{
		// For 75.437 seconds this gives minutes 1, seconds 15 and hundredths 43, shown as
		// 01:15.43.
		int minutes = (int)(this.timer / 60f);
		int seconds = (int)(this.timer % 60f);
		int hundredths = (int)(this.timer * 100f) % 100;
		minutes = Mathf.Min(999, minutes);
		int i = 0;
		RunningTimer.AppendNum(this.buf, ref i, minutes);
		this.buf[i++] = ':';
		RunningTimer.AppendNum(this.buf, ref i, seconds);
		this.buf[i++] = '.';
		RunningTimer.AppendNum(this.buf, ref i, hundredths);
		this.timerText.SetCharArray(this.buf, 0, i);
	}

	private static void AppendNum(char[] buf, ref int i, int num)
	{
		// Writes at least two digits, padding with a zero, and a third from 100 up; minutes capped
		// at 999 keep the output inside the buffer.
		if (num >= 100)
		{
			buf[i++] = RunningTimer.numbers[num / 100 % 10];
		}
		if (num >= 10)
		{
			buf[i++] = RunningTimer.numbers[num / 10 % 10];
		}
		else
		{
			buf[i++] = '0';
		}
		buf[i++] = RunningTimer.numbers[num % 10];
	}

	[SerializeField]
	private TMP_Text timerText;

	public bool useCustomDeltaTime;

	private float timer;

	private char[] buf;

	private float _customDT = 0.016666668f;

	private static readonly char[] numbers = new char[]
	{
		'0',
		'1',
		'2',
		'3',
		'4',
		'5',
		'6',
		'7',
		'8',
		'9'
	};
}
