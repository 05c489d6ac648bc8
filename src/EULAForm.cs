/*
 * Decides whether a licence text exists, shows it and records the player's answer. HasEULAText
 * works this out once and caches it in hasEula (-1 unknown, 0 none, 1 present): a text resource
 * wins, and only when that resource is absent is a localized string checked. Start shows the
 * resource text only if HasEULAText has already run and loaded it, then replaces the version
 * placeholder with the game name and version. Accepting stores a flag in PlayerPrefs and fires
 * onEulaAccepted, while declining only fires onEulaDeclined.
 */
using System;
using Localization;
using QuateVia;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class EULAForm : MonoBehaviour
{
	public static bool HasEULAText
	{
		get
		{
			if (EULAForm.hasEula < 0)
			{
				TextAsset textAsset = Resources.Load<TextAsset>("EULA override");
				if (textAsset != null)
				{
					EULAForm.eulaOverrideText = textAsset.text;
					// An empty resource is treated as no override, so Start keeps the label's own
					// text.
					if (EULAForm.eulaOverrideText != null && EULAForm.eulaOverrideText.Length <= 0)
					{
						EULAForm.eulaOverrideText = null;
					}
					// An empty resource gives 0 here and does not fall back to the localized
					// string.
					EULAForm.hasEula = ((!string.IsNullOrEmpty(EULAForm.eulaOverrideText)) ? 1 : 0);
				}
				else
				{
					EULAForm.hasEula = ((!string.IsNullOrEmpty(Language.Get("newuser_eula", "Servers"))) ? 1 : 0);
				}
			}
			return EULAForm.hasEula == 1;
		}
	}

	public static bool IsEULAAccepted
	{
		get
		{
			return PlayerPrefs.GetInt("eula_Accepted", 0) == 1;
		}
	}

	private void Start()
	{
		if (this.eulaText != null && EULAForm.eulaOverrideText != null)
		{
			this.eulaText.text = EULAForm.eulaOverrideText;
		}
		if (!this.versionInjected && this.eulaText != null && this.eulaText.text.Contains("<VERSION_INFO>"))
		{
			this.eulaText.text = this.eulaText.text.Replace("<VERSION_INFO>", LaunchConfig.Instance.GameName + " " + VersionInfo.Instance.versionName);
			this.versionInjected = true;
		}
	}

	public void AcceptEULA()
	{
		PlayerPrefs.SetInt("eula_Accepted", 1);
		// Saving at once keeps the acceptance even if the application quits straight after.
		PlayerPrefs.Save();
		Debug.Log("User accepted EULA.");
		this.onEulaAccepted.Invoke();
	}

	public void DeclineEULA()
	{
		Debug.Log("User declined EULA.");
		this.onEulaDeclined.Invoke();
	}

	public void Quit()
	{
		Application.Quit();
	}

	private const string EULA_OVERRIDE_RES = "EULA override";

	private const string EULA_ACCEPTED_KEY = "eula_Accepted";

	private const string VERSION_INFO = "<VERSION_INFO>";

	public UnityEvent onEulaAccepted = new UnityEvent();

	public UnityEvent onEulaDeclined = new UnityEvent();

	[SerializeField]
	private TMP_Text eulaText;

	private bool versionInjected;

	private static string eulaOverrideText;

	private static int hasEula = -1;
}
