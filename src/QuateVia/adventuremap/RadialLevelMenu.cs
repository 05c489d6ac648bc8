/*
 * Shows a ring of level buttons around a point on the adventure map and reports which level the
 * player picks. PresentLevels fills a pool of button clones, lays them out evenly on a circle and
 * plays a scale-in and fade-in. While the menu is open, time is slowed to a quarter. The selected
 * level goes to the caller's callback, then Close restores time, removes the escape handler and
 * plays the reverse animation. The field tweenID is shared by opening and closing: while it is
 * non-zero, both PresentLevels and Close are ignored.
 */
using Prime31.GoKitLite;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
	public class RadialLevelMenu : MonoBehaviour
	{
		[SerializeField] private float radius = 300;
		[SerializeField] private float animDuration = 1f;

		[SerializeField] private LineRenderer radialLine;
		
		[SerializeField] private GameObject levelButtonModel;
		
		[SerializeField, Space]
		private RectTransform contents;
		[SerializeField] private Transform buttonsHolder;
		[SerializeField] private bool followCamera;

		/// <summary>
		/// Pool of button clones that is reused across presentations; it only grows, and the
		/// buttons left over are hidden.
		/// </summary>
		List<GameObject> levelButtons = new List<GameObject>();

		[Header("Level icons")]
		[SerializeField]
		QuateVia.levelselector.LevelIconCollection levelIcons;

		public delegate void LevelChosen(QuateVia.levels.GameLevel level);
		/// <summary>
		/// Cleared by Close, so a click that lands after closing reaches no caller.
		/// </summary>
		LevelChosen onLevelChosen;

		/// <summary>
		/// Id of the running open or close tween, with 0 meaning no animation is running; the
		/// completion handlers set it back to 0.
		/// </summary>
		int tweenID;
		Canvas parentCanvas;
		Camera mapCamera;
		/// <summary>
		/// Kept so LateUpdate can re-project the same map point while followCamera is set.
		/// </summary>
		Vector3 presentWorldPos;
		Vector3 previousCameraPos;

		void Awake()
		{
			// Builds a 48-point circle of the given radius, starting at the top and going
			// clockwise because x uses sin and y uses cos. With radius 300, point 12 (angle π/2)
			// is (300, 0).
			float angle = 0f;
			Vector3[] pos = new Vector3[48];
			for (int i = 0; i < 48; i++) {
				pos[i] = new Vector3(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius, 0f);
				angle += 2 * Mathf.PI / 48f;
			}

			radialLine.positionCount = pos.Length;
			radialLine.SetPositions(pos);

			levelButtonModel.SetActive(false);
		}

		bool OnEscapePressed()
		{
			if (gameObject.activeSelf)
			{
				Close();
				return true;
			}
			return true;
		}

		void OnDestroy()
		{
			// Closing in OnDestroy restores the time scale and removes the escape handler; a
			// running open or close tween is stopped first so Close does not return early.
			if (tweenID != 0 && GoKitLite.HasInstance)
				GoKitLite.instance.stopTween(tweenID);
			tweenID = 0;
			Close(false);
		}

		public void PresentLevels(List<QuateVia.levels.GameLevel> levels, LevelChosen onLevelChosen, Vector3 worldPos, Camera mapCamera)
		{
			// A present request that arrives during an open or close animation is dropped.
			if (tweenID != 0)
				return;
			QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
			if (Game.Instance != null && !Ekapeli.EkapeliInstance.testRobotActive)
				Time.timeScale = 0.25f;

			while (levelButtons.Count < levels.Count)
			{
				AddLevelButton();
			}
			for (int i = levels.Count; i < levelButtons.Count; ++i)
			{
				levelButtons[i].SetActive(false);
			}

			float angle = 0f;
			// Spreads the buttons evenly around the circle. With 4 levels the step is π/2, so the
			// buttons sit at the top, right, bottom and left.
			float angleDelta = 2 * Mathf.PI / levels.Count;

			for (int i = 0; i < levels.Count; i++)
			{
				levelButtons[i].transform.localPosition = new Vector3(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius, 0f);
				InitLevelButton(levelButtons[i], levels[i]);

				angle += angleDelta;
			}

			// Resetting this makes the movement check in AlignToWorldPos compare against the
			// origin, so the first alignment normally goes through.
			previousCameraPos = Vector3.zero;
			
			this.mapCamera = mapCamera;
			presentWorldPos = worldPos;
			AlignToWorldPos(worldPos);

			GInput.OnEscapePressedEvent += OnEscapePressed;

			CanvasGroup canvasGroup = contents.GetComponent<CanvasGroup>();
			GetComponent<EmptyBlockingGraphic>().enabled = true;
			
			this.onLevelChosen = onLevelChosen;
			gameObject.SetActive(true);
			contents.localScale = Vector3.one;
			// Clicks are blocked until the scale-in completes, so a button can't be picked
			// mid-animation.
			canvasGroup.blocksRaycasts = false;
			var tween = GoKitLite.instance.scaleFrom(contents, animDuration, Vector3.zero);
			tweenID = tween.getId();
			tween.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
			// Because time runs at 0.25 while the menu is open, the tween and the fade both ignore
			// the time scale and run at full speed.
			tween.setTimeScaleIndependent();
			tween.setCompletionHandler(tr => {
				tweenID = 0;
				if (canvasGroup != null)
					canvasGroup.blocksRaycasts = true;
			});

			CanvasGroupFade fade = canvasGroup.gameObject.AddOrGetComponent<CanvasGroupFade>();
			canvasGroup.alpha = 0;
			// The fade is disabled while it is set up and enabled again afterwards, so it starts
			// fresh from alpha 0 toward 1.
			fade.enabled = false;
			fade.delay = 0f;
			fade.timeScaleIndependent = true;
			fade.targetAlpha = 1f;
			fade.fadeTime = animDuration;
			fade.enabled = true;
		}

		void LateUpdate()
		{
			if (followCamera && mapCamera != null)
			{
				AlignToWorldPos(presentWorldPos);
			}
		}

		void AlignToWorldPos(Vector3 worldPos)
		{
			if (mapCamera == null)
			{
				Debug.LogError("No camera");
				return;
			}
			if (contents == null)
			{
				Debug.LogError("No contents");
				return;
			}

			Vector3 camPos = mapCamera.transform.position;
			float deltaCamPos = (mapCamera.transform.position - previousCameraPos).sqrMagnitude;
			// Skips the work when the camera has moved less than 0.01 units (squared distance
			// 0.0001) since the last alignment.
			if (deltaCamPos < 0.0001f)
				return;

			if (parentCanvas == null)
				parentCanvas = GetComponentInParent<Canvas>();
			if (parentCanvas == null)
			{
				Debug.LogError("No parent canvas");
				return;
			}

			// WorldToScreenPoint gives pixels, and dividing by the canvas scale factor turns them
			// into canvas units. At scale factor 2, the screen point (800, 600) becomes (400,
			// 300).
			Vector2 scaled = RectTransformUtility.WorldToScreenPoint(mapCamera, worldPos);
			scaled.x /= parentCanvas.scaleFactor;
			scaled.y /= parentCanvas.scaleFactor;

			contents.anchoredPosition = scaled;
			previousCameraPos = camPos;
		}

		public void Close(bool animated = true)
		{
			// Close is also ignored while the opening animation runs. OnDestroy stops that tween
			// first for this reason.
			if (tweenID != 0)
				return;
			if (Game.Instance != null && !Ekapeli.EkapeliInstance.testRobotActive)
				Time.timeScale = 1f;
			onLevelChosen = null;
			GInput.OnEscapePressedEvent -= OnEscapePressed;
			if (animated)
			{
				CanvasGroup canvasGroup = contents.GetComponent<CanvasGroup>();
				GetComponent<EmptyBlockingGraphic>().enabled = false;
				contents.localScale = Vector3.one;
				canvasGroup.blocksRaycasts = false;
				var tween = GoKitLite.instance.scaleTo(contents, animDuration, Vector3.zero);
				tweenID = tween.getId();
				tween.setEaseFunction(GoKitLiteEasing.Back.EaseIn);
				tween.setTimeScaleIndependent();
				tween.setCompletionHandler(tr => {
					tweenID = 0;
					// The object is deactivated only after the scale-down finishes, so the
					// animation stays visible.
					gameObject.SetActive(false);
				});

				CanvasGroupFade fade = canvasGroup.gameObject.AddOrGetComponent<CanvasGroupFade>();
				canvasGroup.alpha = 1;
				fade.enabled = false;
				fade.delay = 0f;
				fade.timeScaleIndependent = true;
				fade.targetAlpha = 0f;
				fade.fadeTime = animDuration;
				fade.enabled = true;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		void InitLevelButton(GameObject levelButton, QuateVia.levels.GameLevel level)
		{
			levelButton.SetActive(true);

			Button button = levelButton.GetComponent<Button>();
			// The button prefab must have children named Icon, Overlay and Overlay 2; if one is
			// missing, the .gameObject access throws.
			GameObject icon = button.transform.Find("Icon").gameObject;
			GameObject overlay = button.transform.Find("Overlay").gameObject;
			GameObject overlay2 = button.transform.Find("Overlay 2").gameObject;

			// If no level is given, create an empty button
			if (level == null)
			{
				button.interactable = false;
				icon.SetActive(false);
				overlay.SetActive(false);
				overlay2.SetActive(false);
				return;
			}

			button.interactable = (level.moduleSettings.gameModule != QuateVia.ingame.IngameModule.Generic);

			// The buttons are pooled, so old listeners are cleared to keep clicks from stacking
			// across presentations.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				// A copy of the clicked button is left on the canvas as feedback. Its disabled
				// color is white, so it keeps full color while non-interactive. It fades over 0.5
				// s after a 0.5 s delay and is destroyed at 1 s.
				Button clicked = Instantiate(button);
				clicked.transform.SetParent(button.GetComponentInParent<Canvas>().transform, false);
				clicked.transform.position = button.transform.position;
				Button cButton = clicked.GetComponent<Button>();
				ColorBlock cColors = cButton.colors;
				cColors.disabledColor = new Color(1f, 1f, 1f, 1f);
				cButton.colors = cColors;
				cButton.interactable = false;
				clicked.gameObject.AddComponent<CanvasGroup>();
				Destroy(clicked.gameObject, 1f);

				CanvasGroupFade fade = clicked.gameObject.AddOrGetComponent<CanvasGroupFade>();
				fade.enabled = false;
				fade.delay = 0.5f;
				fade.targetAlpha = 0f;
				fade.fadeTime = 0.5f;
				fade.enabled = true;
				fade.timeScaleIndependent = true;

				button.gameObject.SetActive(false);
				SelectLevel(level);
			});

			// The first sprite is the main icon and the second, if present, fills Overlay. Overlay
			// 2 shows a progress icon only when the progress type is non-negative and progress is
			// available.
			Sprite[] icons = level.GetLevelPicture(levelIcons);
			if (icons != null && icons.Length > 0)
			{
				icon.SetActive(icons[0] != null);
				icon.GetComponent<Image>().sprite = icons[0];
				if (icons.Length > 1)
				{
					overlay.SetActive(true);
					overlay.GetComponent<Image>().sprite = icons[1];
				}
				else
					overlay.SetActive(false);

				if (level.moduleSettings.progressType >= 0 && ProgressFeedback.CanGetProgress(level))
				{
					overlay2.SetActive(true);
					overlay2.GetComponent<Image>().sprite = ProgressFeedback.GetProgressIcon(level);
				}
				else
					overlay2.SetActive(false);
			}
			else
			{
				icon.SetActive(false);
				overlay.SetActive(false);
				overlay2.SetActive(false);
			}
		}

		void SelectLevel(QuateVia.levels.GameLevel level)
		{
			// The callback runs before Close, because Close clears onLevelChosen.
			if (onLevelChosen != null)
				onLevelChosen(level);
			Close();
		}

		void AddLevelButton()
		{
			// The model is deactivated in Awake, so each clone is activated explicitly after it is
			// parented under buttonsHolder.
			GameObject g = GameObject.Instantiate(levelButtonModel);
			g.transform.SetParent(buttonsHolder, false);
			g.SetActive(true);
			levelButtons.Add(g);
		}
	}
}
