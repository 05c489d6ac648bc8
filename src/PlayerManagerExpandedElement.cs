/*
 * Builds the expanded view of a player card and animates it open and closed. SetupExpandedCard
 * copies state from a collapsed card, lightens the background and clears the old rows. It then
 * appends rows to the scroll content in a fixed order: shared notice, basic info, letter-learning
 * graph, dates, stats from the provider, then alerts. The nested row classes carry each row's
 * data, and the custom ones load a prefab from Resources by name and fill its behaviour. AnimateIn
 * and AnimateOut run scale, fade and position tweens together, and the isAnimating flag blocks
 * closing until the scale tween completes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia.player.stats;
using QuateVia.player.alerts;
using Prime31.GoKitLite;
using Localization;


public class PlayerManagerExpandedElement : PlayerManagerElement
{
	/// <summary>
	/// Plain data for one row; SetupExpandedCard treats a row whose statValue is null as a heading
	/// rather than a name/value row.
	/// </summary>
	public class BasicStatRow
	{
		public string statName;
		public string statValue;
		public string tooltip;
		public Sprite icon;

		public BasicStatRow(string name, string value, string tooltip = null, Sprite icon = null)
		{
			this.statName = name;
			this.statValue = value;
			this.tooltip = tooltip;
			this.icon = icon;
		}
	}

	/// <summary>
	/// Row drawn from a prefab found by Resources name; the base gets null name and value, so only
	/// the tooltip is carried over.
	/// </summary>
	public class CustomStatRow : BasicStatRow
	{
		protected string prefabName;
		protected Dictionary<string, object> customParams;

		public CustomStatRow(string prefabName, string tooltip = null) : base(null, null, tooltip)
		{
			this.prefabName = prefabName;
		}

		/// <summary>
		/// The dictionary is created on first use; Dictionary.Add throws ArgumentException if the
		/// same param is added twice.
		/// </summary>
		public void AddCustomParam(string param, object value)
		{
			if (customParams == null)
			{
				customParams = new Dictionary<string, object>();
			}
			customParams.Add(param, value);
		}

		/// <summary>
		/// Returns null when AddCustomParam was never called.
		/// </summary>
		public Dictionary<string, object> GetCustomParams()
		{
			return customParams;
		}

		/// <summary>
		/// Gives null both when no params exist and when the key is absent, so callers cannot tell
		/// a missing key from a stored null.
		/// </summary>
		public object GetCustomParam(string param)
		{
			object value = null;
			customParams?.TryGetValue(param, out value);
			return value;
		}

		/// <summary>
		/// Loads and clones the prefab, then looks for CustomStatRowBehaviour on the root object
		/// only and hands it this row and the tooltip; returns null if the prefab cannot be loaded.
		/// </summary>
		public virtual GameObject Instantiate()
		{
			var prefab = Resources.Load<GameObject>(prefabName);
			if (prefab == null)
			{
				Debug.LogError("Failed to load custom row prefab from resources: " + prefabName);
				return null;
			}
			var go = UnityEngine.Object.Instantiate(prefab);
			if (go == null)
			{
				Debug.LogError("Failed to instantiate custom row prefab: " + prefab, prefab);
			} else {
				var behaviour = go.GetComponent<CustomStatRowBehaviour>();
				if (behaviour != null)
				{
					behaviour.PopulateWithData(this);
					behaviour.SetTooltip(tooltip);
				}
			}
			return go;
		}
	}

	public class GraphRow : CustomStatRow
	{
		private GraphData graph;
		private float height;

		public GraphRow(string prefabName, GraphData graph, float height = 1f) : base(prefabName)
		{
			this.graph = graph;
			this.height = height;
		}

		/// <summary>
		/// Unlike the base lookup, GraphRowBehaviour is searched for in children, and it receives
		/// the graph and height set in the constructor.
		/// </summary>
		public override GameObject Instantiate()
		{
			var go = base.Instantiate();
			var graphBehaviour = go.GetComponentInChildren<GraphRowBehaviour>();
			if (graphBehaviour == null)
			{
				Debug.LogError($"Graph prefab {prefabName} does not contain GraphRowBehaviour!");
			} else {
				graphBehaviour.PopulateWithGraph(graph, height);
			}
			return go;
		}
	}

	public class AlertRow
	{
		public string alertText;
		public PlayerAlertLevel alertLevel;
		public DateTime timestamp;
		public string tooltip;
		public int alertLevelDetailed;

		/// <summary>
		/// Level, detailed level and timestamp are copied from the alert now, so later changes to
		/// the alert do not reach this row; alert must not be null.
		/// </summary>
		public AlertRow(string alertText, Alert alert, string tooltip = null)
		{
			this.alertText = alertText;
			this.alertLevel = alert.AlertLevel;
			this.alertLevelDetailed = alert.GetDetailedAlertLevel();
			this.timestamp = alert.Timestamp;
			this.tooltip = tooltip;
		}
	}

	public class CustomAlertRow : AlertRow
	{
		public Alert alert;
		public string alertPrefabName;

		public CustomAlertRow(Alert alert, string alertPrefabName, string tooltip = null) : base(null, alert, tooltip)
		{
			this.alert = alert;
			this.alertPrefabName = alertPrefabName;
		}

		/// <summary>
		/// Icon and colour are picked by the caller from the alert level; the behaviour is searched
		/// for among children, not only on the root.
		/// </summary>
		public GameObject Instantiate(Sprite icon, Color iconColor)
		{
			var prefab = Resources.Load<GameObject>(alertPrefabName);
			if (prefab == null)
			{
				Debug.LogError("Failed to load alert prefab from resources: " + alertPrefabName);
				return null;
			}

			var go = UnityEngine.Object.Instantiate(prefab);
			var alertBehaviour = go.GetComponentInChildren<CustomAlertBehaviour>();
			if (alertBehaviour == null)
			{
				Debug.LogError($"Alert prefab {alertPrefabName} does not contain CustomAlertBehaviour derived script!");
			} else {
				alertBehaviour.PopulateWithAlert(alert);
				alertBehaviour.SetIcon(icon, iconColor);
				alertBehaviour.SetTooltip(tooltip);
			}
			return go;
		}
	}

	/// <summary>
	/// Base tween length: fades in over 0.9 of it (about 0.3) and moves over 0.8 of it (about
	/// 0.266).
	/// </summary>
	private const float ANIM_DURATION = 0.333f;
	/// <summary>
	/// The card grows from, and shrinks to, 20% of full size.
	/// </summary>
	private static readonly Vector3 ANIM_SCALE = new Vector3(0.2f, 0.2f, 0.2f);

	//---------------------------
	// Inspector
	//---------------------------
	[Header("Expanded card")]
	[SerializeField] private Transform statAreaContent;
	[SerializeField] private RectTransform scrollArea;
	[SerializeField] private GameObject statRowPrefab;
	[SerializeField] private GameObject headingPrefab;
	[SerializeField] private GameObject textRowPrefab;
	[Space]
	public PlayerManagerElement dummyPlayerCard;

	/// <summary>
	/// Set by both animations and cleared only in the scale tween's completion handler, since scale
	/// is the longest tween.
	/// </summary>
	private bool isAnimating;
	/// <summary>
	/// Stored by AnimateIn so AnimateOut can move the card back to where it came from.
	/// </summary>
	private Vector3 expandedFromPosition;
	/// <summary>
	/// Tween ids are kept so OnDestroy can stop tweens still running on this card.
	/// </summary>
	private int scaleTweenId = 0;
    private int fadeTweenId = 0;
    private int positionTweenId = 0;
	/// <summary>
	/// Reused buffer for Scrolled, filled by GetComponentsInChildren.
	/// </summary>
	private List<GraphRowBehaviour> graphList = new List<GraphRowBehaviour>();

	// Base
	protected override void Awake()
	{
		// Hides the dummy card at start so it is never shown.
		if (dummyPlayerCard != null) {
			dummyPlayerCard.gameObject.SetActive(false);
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (GoKitLite.HasInstance)
		{
            GoKitLite.instance.stopTween(scaleTweenId, false);
            GoKitLite.instance.stopTween(fadeTweenId, false);
            GoKitLite.instance.stopTween(positionTweenId, false);
		}
	}

	/// <summary>
	/// Can be called again for another card, because it clears old rows and rebinds the click
	/// handler each time.
	/// </summary>
	public void SetupExpandedCard(PlayerManager manager, PlayerManagerElement card)
	{
		this.manager = manager;
		playerRef = card.playerRef;
		isShared = card.isShared;
		playerName = card.playerName;
		SetID(card.playerID);
		icon.texture = card.icon.texture;
		icon.enabled = card.icon.enabled;
		contentLanguageText.text = card.contentLanguageText.text;

		playerSettingsButton.SetActive(QuateVia.ui.menus.PlayerSettingsMenu.HaveSettingsForPlayer(playerRef));
		Button ourButton = GetComponent<Button>();
		// Clearing listeners first keeps repeated setups from stacking CardClicked handlers.
		ourButton.onClick.RemoveAllListeners();
		ourButton.onClick.AddListener(() => CardClicked());

		// Progress
		ProgressValue = card.ProgressValue;
		ProgressBarVisible = card.ProgressBarVisible;
		progressTextStr = card.progressTextStr;
		// An empty progress string hides the text; when the bar is hidden the text object is left
		// as it was.
		if (ProgressBarVisible && progressText != null)
		{
			if (String.IsNullOrEmpty(progressTextStr))
			{
				progressText.gameObject.SetActive(false);
			} else {
				progressText.text = progressTextStr;
				progressText.gameObject.SetActive(true);
			}
		}

		// Scroll area
		if (!ProgressBarVisible)
		{
			// The scroll area's bottom offset is 28 without the progress bar and 95 with it,
			// leaving room for the bar.
			var margin = scrollArea.offsetMin;
			margin.y = 28f;
			scrollArea.offsetMin = margin;
		}
		else
		{
			var margin = scrollArea.offsetMin;
			margin.y = 95f;
			scrollArea.offsetMin = margin;
		}

		// Alert
		AlertLevel = card.AlertLevel;

		// Lighten color
		var image = GetComponent<Image>();
		Color lightened;
		float h, s, l;
		lightened = image.color;
		lightened.ToHSL(out h, out s, out l);
		// Lightness rises by 5% and is clamped: l = 0.6 gives 0.63, and l = 0.98 gives 1.029,
		// clamped to 1.
		image.color = ColorExtensions.HSLToColor(h, s, Mathf.Clamp01(l * 1.05f));

		// Delete old stats
		for (int i = statAreaContent.childCount - 1; i >= 0; --i)
		{
			// Children are removed from the last index down, because DestroyImmediate detaches
			// each one at once and shifts the later indices.
			Transform child = statAreaContent.GetChild(i);
			DestroyImmediate(child.gameObject);
		}

		if (isShared)
		{
			// A shared group and a shared single player get different texts; the card's shared
			// icon is then hidden because the row shows it.
			if (groupRef != null)
			{
				AddTextRow(Language.Get("sharing_sharedGroupInfo"), null, sharedIcon.sprite, sharedIcon.color);
			} else {
				AddTextRow(Language.Get("sharing_sharedPlayerInfo"), null, sharedIcon.sprite, sharedIcon.color);
			}
			sharedIcon.gameObject.SetActive(false);
		}

		// Basic info
		AddStatHeading(Language.Get("playerManager_basicInfo"));
		AddStatRow(Language.Get("playerManager_time"), PlayerManagerElement.GetPlayTimeString(card.playTimeValue));
		AddStatRow(Language.Get("playerManager_levelTime"), card.levelPlayTime.text);

		// Letter-sound steps
		var letterLearningGraph = QuateVia.player.stats.ReadingLevelGraph.GetTimesGraphDataFromPlayer(card.playerRef);
		// The graph is shown only with at least two points and is drawn as bars from the
		// "LetterLearningGraph" prefab.
		if (letterLearningGraph != null && letterLearningGraph.graphPoints.Count >= 2)
		{
			letterLearningGraph.graphType = GraphData.GraphType.bars;
			letterLearningGraph.yName = Language.Get("playerManager_minutesPlayed");
			var graphRow = new GraphRow("LetterLearningGraph", letterLearningGraph, 1f);
			var go = graphRow.Instantiate();
			go.transform.SetParent(statAreaContent, false);
		}
		AddStatRow(Language.Get("playerManager_playedDate"), card.lastPlayedTimeStr);
		AddStatRow(Language.Get("playerManager_createdDate"), card.createdTimeStr);
		
		// Initialize usage stats
		if (QuateVia.game.GameSettings.PlayerStatsProvider != null)
		{
			var statsRows = QuateVia.game.GameSettings.PlayerStatsProvider.GetBasicStatRows(card.playerRef);
			if (statsRows != null)
			{
				for(int i = 0; i < statsRows.Count; ++i)
				{
					var row = statsRows[i];
					// CustomStatRow is tested first since it also is a BasicStatRow; for plain
					// rows, a null value makes the row a heading.
					if (row is CustomStatRow customRow)
					{
						AddCustomStatRow(customRow);
					} else {
						if (row.statValue == null)
						{
							AddStatHeading(row.statName, row.tooltip);
						} else {
							AddStatRow(row.statName, row.statValue, row.tooltip, row.icon);
						}
					}
				}
			}

			// Alerts
			AddStatHeading(Language.Get("playerManager_alerts"));
			// The alerts heading is always added when a provider exists; at NoAlert the provider
			// is not asked for alert rows.
			if (AlertLevel == PlayerAlertLevel.NoAlert)
			{
				AddTextRow(Language.Get("playerManager_noAlerts"), null, alertIcons.noAlert.icon, alertIcons.noAlert.color);
			} else
			{
				var alertRows = QuateVia.game.GameSettings.PlayerStatsProvider.GetAlertRows(card.playerRef);
				if (alertRows != null)
				{
					for (int i = 0; i < alertRows.Count; ++i)
					{
						var row = alertRows[i];
						var icon = alertIcons.noAlert;
						// LowAlert shares the default branch, so any other level on a row, NoAlert
						// included, gets the low-alert icon.
						switch (row.alertLevel)
						{
							case PlayerAlertLevel.LowAlert:
							default: icon = alertIcons.lowAlert; break;
							case PlayerAlertLevel.MediumAlert: icon = alertIcons.mediumAlert; break;
							case PlayerAlertLevel.HighAlert: icon = alertIcons.highAlert; break;
						}
						if (row is CustomAlertRow customAlert)
						{
							AddCustomAlertRow(customAlert, icon.icon, icon.color);
						} else {
							AddTextRow(row.alertText, row.tooltip, icon.icon, icon.color);
						}
					}
				}
			}
		}
	}

	public void CloseExpandedCard()
	{
		// Ignored while a tween is running or the card is inactive, so a second close cannot start
		// over a running one.
		if (isAnimating || !gameObject.activeSelf) return;
		MenuManager.Instance.HideTooltip();
		AnimateOut();
	}

	public void Scrolled()
	{
		MenuManager.Instance.HideTooltip();
		// Tooltips on every graph under the card are hidden as well as the global tooltip, since
		// scrolling would leave them misplaced.
		GetComponentsInChildren(graphList);
		foreach (var val in graphList)
		{
			val.HideTooltip();
		}
	}

	public void AnimateIn(Vector3 fromPos)
	{
		isAnimating = true;
		expandedFromPosition = fromPos;

		// Scale is reset to one first so scaleFrom runs from 20% up to full size.
		transform.localScale = Vector3.one;
		scaleTweenId = GoKitLite.instance.scaleFrom(transform, ANIM_DURATION, ANIM_SCALE)
			.setEaseFunction(GoKitLiteEasing.Back.EaseOut)
			.setTimeScaleIndependent()
			.setCompletionHandler((t) => {
				isAnimating = false;
			}).getId();

		this.CanvasGroup.alpha = 0f;
		FloatTweenProperty prop = new FloatTweenProperty(this.CanvasGroup, "alpha", 1f, false);
		fadeTweenId = GoKitLite.instance.propertyTween(prop, ANIM_DURATION * 0.9f)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
			.setTimeScaleIndependent()
			.getId();

		var rt = transform as RectTransform;
		// Zero offsets stretch the card to its parent's rect before the position tween starts from
		// fromPos.
		rt.offsetMax = Vector2.zero;
		rt.offsetMin = Vector2.zero;

		positionTweenId = GoKitLite.instance.positionFrom(transform, ANIM_DURATION * 0.8f, fromPos)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
			.setTimeScaleIndependent()
			.getId();

		if (manager != null)
		{
			manager.DimBackground();
		}
	}

	public void AnimateOut()
	{
		isAnimating = true;

		transform.localScale = Vector3.one;
		// The close work runs only when the scale tween ends: the manager gets ExpandCard(null)
		// and OnExpandedCardClosed fires.
		scaleTweenId = GoKitLite.instance.scaleTo(transform, ANIM_DURATION, ANIM_SCALE)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
			.setTimeScaleIndependent()
			.setCompletionHandler((t) => {
				isAnimating = false;
				if (manager != null)
				{
					manager.ExpandCard(null);
				}
				OnExpandedCardClosed?.Invoke();
			}).getId();

		this.CanvasGroup.alpha = 1f;
		FloatTweenProperty prop = new FloatTweenProperty(this.CanvasGroup, "alpha", 0f, false);
		// Fades from 1 to 0 over the full duration, in step with the shrink.
		fadeTweenId = GoKitLite.instance.propertyTween(prop, ANIM_DURATION)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
			.setTimeScaleIndependent()
			.getId();

		positionTweenId = GoKitLite.instance.positionTo(transform, ANIM_DURATION * 0.8f, expandedFromPosition)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
			.setTimeScaleIndependent()
			.getId();

		if (manager != null)
		{
			// The background is restored as the close starts, not when it ends.
			manager.RestoreBackground();
		}
	}

	public event QuateVia.DefaultDelegate OnExpandedCardClosed;
	
	/// <summary>
	/// Each Add method appends its row as the last child of the content, so the order of calls in
	/// SetupExpandedCard is the display order.
	/// </summary>
	private GameObject AddStatRow(string stat, string value, string tooltip = null, Sprite icon = null)
	{
		var go = Instantiate(statRowPrefab);
		var row = go.GetComponent<PlayerManagerStatRow>();
		row.SetText(stat, value, icon);
		row.SetTooltip(tooltip);
		go.transform.SetParent(statAreaContent, false);
		return go;
	}

	private GameObject AddTextRow(string text, string tooltip = null, Sprite icon = null)
	{
		var go = Instantiate(textRowPrefab);
		var row = go.GetComponent<PlayerManagerStatRow>();
		row.SetText(text, null, icon);
		row.SetTooltip(tooltip);
		go.transform.SetParent(statAreaContent, false);
		return go;
	}

	/// <summary>
	/// The four-argument calls in SetupExpandedCard bind here, so the icon colour is applied.
	/// </summary>
	private GameObject AddTextRow(string text, string tooltip, Sprite icon, Color iconColor)
	{
		var go = Instantiate(textRowPrefab);
		var row = go.GetComponent<PlayerManagerStatRow>();
		row.SetText(text, null, icon);
		row.SetIconColor(iconColor);
		row.SetTooltip(tooltip);
		go.transform.SetParent(statAreaContent, false);
		return go;
	}

	private GameObject AddCustomStatRow(CustomStatRow customRow)
	{
		var go = customRow.Instantiate();
		go.transform.SetParent(statAreaContent, false);
		return go;
	}

	private GameObject AddCustomAlertRow(CustomAlertRow customAlert, Sprite icon, Color iconColor)
	{
		var go = customAlert.Instantiate(icon, iconColor);
		go.transform.SetParent(statAreaContent, false);
		return go;
	}

	/// <summary>
	/// The heading's tooltip trigger is shown only when a tooltip is given and hidden otherwise.
	/// </summary>
	private GameObject AddStatHeading(string title, string tooltip = null)
	{
		var go = Instantiate(headingPrefab);
		go.GetComponentInChildren<TMP_Text>().text = title;
		var component = go.GetComponentInChildren<TouchTooltipTrigger>();
		if (tooltip != null && component != null)
		{
			component.tooltipText = tooltip;
			component.gameObject.SetActive(true);
		} else
		if (tooltip == null && component != null)
		{
			component.gameObject.SetActive(false);
		}
		go.transform.SetParent(statAreaContent, false);
		return go;
	}

	// PlayerManagerElement
	protected override void CardClicked(bool forceExpand = false)
	{
		// With a tooltip open, a click only dismisses it, and a further click closes the card.
		if (Tooltip.TooltipActive)
		{
			MenuManager.Instance.HideTooltip();
		} else
		{
			CloseExpandedCard();
		}
	}
}
