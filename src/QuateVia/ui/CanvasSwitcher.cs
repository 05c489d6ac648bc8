/*
 * Moves a UI object under the right canvas when it is enabled and, for modal objects, registers
 * and later dismisses it through GUIHandler. MoveToCorrectCanvas picks a canvas in the uGUI
 * Holder, or in a "uGUI Canvas" object it finds or builds, and notifies CanvasChangedListeners
 * before reparenting. The handled flag makes setup run once per enable. OnDisable clears the flag
 * and ends the modal.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ui
{
	public class CanvasSwitcher : MonoBehaviour
	{
		public delegate void CanvasChangedHandler();

		//////////////////////////////////////////////////////////////////////////////
		// Events
		//////////////////////////////////////////////////////////////////////////////

		public event CanvasChangedHandler CanvasChangedListeners;

		//////////////////////////////////////////////////////////////////////////////


		//////////////////////////////////////////////////////////////////////////////
		// Exposed
		//////////////////////////////////////////////////////////////////////////////

		[Tooltip("Set true to make this a modal object (other canvases will be non-interactable).")]
		public bool makeModal;

		[Tooltip("If true, modal object will be deactivated when user clicks outside it's bounds (affects modal only).")]
		public bool deactivateWhenClickedOutside;

		[Tooltip("If true, the object will force the overlay canvas to be actually renderer as an overlay (it might be set to screen space GUI camera).")]
		public bool forceOverlay;

		[Tooltip("Set true to use the overlay canvas, false uses the normal canvas rendered by GUICamera.")]
		public bool isOverlay = true;

		//////////////////////////////////////////////////////////////////////////////


		public bool handled { get; private set; }


		//////////////////////////////////////////////////////////////////////////////
		// MonoBehaviour
		//////////////////////////////////////////////////////////////////////////////

		void OnEnable()
		{
			Init();
		}


		/// <summary>
		/// Runs the same one-shot setup on demand; a later OnEnable does nothing because handled is
		/// then true.
		/// </summary>
		public void ForceInit()
		{
			Init();
		}


		void Init()
		{
			// Stops ForceInit and OnEnable from both reparenting the object or registering the
			// modal twice.
			if (handled)
				return;


			GameObject uGUIHolder = GUIHandler.FindUGUIHolder();
			var moved = MoveToCorrectCanvas(uGUIHolder);

			// The fallback branch of MoveToCorrectCanvas also returns true, so a modal still
			// begins when no holder exists.
			if (moved && makeModal)
			{
				GUIHandler.BeginModalObject(transform.gameObject);

				if (deactivateWhenClickedOutside)
					gameObject.AddComponent<ClickedOutsideGuiDestroy>();
			}

			handled = true;
		}


		void OnDisable()
		{
			// Cleared so the next OnEnable places the object again.
			handled = false;

			if (makeModal && !Game.Exited)
				DismissModal();
		}


		// Requires there to be an object holding the canvas, called "uGUI Holder"
		// Currently supports having "ModalCanvas" "Canvas" and "OverlayCanvas" as children
		// Will set the object as child of appropriate canvas depending on makeModal and isOverlay
		public bool MoveToCorrectCanvas(GameObject uGUIHolder)
		{
			if (uGUIHolder)
			{
				Canvas target_canvas = null;
				// makeModal takes precedence over isOverlay, e.g. makeModal=false and
				// isOverlay=true selects "OverlayCanvas".
				if (makeModal)
				{
					target_canvas = uGUIHolder.transform.FindTransformInChildren("ModalCanvas").GetComponent<Canvas>();
				}
				else if (isOverlay)
				{
					target_canvas = uGUIHolder.transform.FindTransformInChildren("OverlayCanvas").GetComponent<Canvas>();
				}
				else
				{
					target_canvas = uGUIHolder.transform.FindTransformInChildren("Canvas").GetComponent<Canvas>();
				}

				if (!target_canvas)
				{
					Debug.LogError("uGUI Holder should contain child objects 'Canvas', 'OverlayCanvas' and 'ModalCanvas'!");
					return false;
				}


				// Listeners are notified before reparenting, including when the object is already
				// under the target canvas.
				if (CanvasChangedListeners != null)
					CanvasChangedListeners();


				var targetTransform = target_canvas.transform;

				// Already placed: it is only moved to the end of its siblings so uGUI draws it on
				// top, and the canvas settings below are left alone.
				if (transform.IsChildOf(targetTransform))
				{
					transform.SetAsLastSibling();
					return true;
				}

				// Set parent to required canvas
				transform.SetParent(targetTransform, false);
				transform.SetAsLastSibling();
				// The target canvas object is activated in case it was inactive.
				targetTransform.gameObject.SetActive(true);

				// Only changes the shared modal canvas while it has no camera yet. It then renders
				// through the GUI camera at plane distance 3, with sorting order 999 on the "GUI"
				// sorting layer. Later modals find worldCamera set and leave it.
				if (!forceOverlay && makeModal && target_canvas.renderMode == RenderMode.ScreenSpaceOverlay && target_canvas.worldCamera == null)
				{
					Camera guiCam = Game.GetGUICamera();
					if (guiCam != null)
					{
						target_canvas.planeDistance = 3f;
						target_canvas.worldCamera = guiCam;
						target_canvas.renderMode = RenderMode.ScreenSpaceCamera;
						target_canvas.sortingLayerName = "GUI";
						target_canvas.sortingOrder = 999;
					}
				}

				// Because forceOverlay skips the conversion above, this undoes a camera-space mode
				// the canvas already has.
				if (forceOverlay && target_canvas.renderMode != RenderMode.ScreenSpaceOverlay)
				{
					target_canvas.renderMode = RenderMode.ScreenSpaceOverlay;
				}

				return true;
			}
			else
			{
				// Without a holder, objects go under a plain canvas found by name, or one built
				// here with a raycaster and an EventSystem loaded from Resources if the scene
				// lacks one.
				GameObject defaultCanvasHolder = GameObject.Find("uGUI Canvas");
				if (defaultCanvasHolder == null)
				{
					Debug.LogWarning("uGUI Holder was not found, consider adding it to the scene. Creating new canvas..");

					if (makeModal)
					{
						Debug.LogError("Modal GUI objects are only supported for scenes with the uGUI Holder!");
					}

					defaultCanvasHolder = new GameObject("uGUI Canvas");
					var canvas = defaultCanvasHolder.AddComponent<Canvas>();
					canvas.renderMode = RenderMode.ScreenSpaceOverlay;
					canvas.pixelPerfect = true;
					defaultCanvasHolder.AddComponent<GraphicRaycaster>();
					defaultCanvasHolder.AddComponent<GraphoResolution>();


					var eventSystem = FindObjectOfType<EventSystem>();
					if (!eventSystem)
					{
						GameObject eventSystemRes = Resources.Load<GameObject>("GUI/EventSystem");
						GameObject eventSystemInst = Instantiate(eventSystemRes);
						eventSystemInst.transform.SetParent(defaultCanvasHolder.transform, false);
						eventSystem = eventSystemInst.GetComponent<EventSystem>();
					}
				}

				if (CanvasChangedListeners != null)
					CanvasChangedListeners();


				var holderTransform = defaultCanvasHolder.transform;

				if (this.transform.IsChildOf(holderTransform))
				{
					this.transform.SetAsLastSibling();
					return true;
				}

				this.transform.SetParent(holderTransform, false);
				this.transform.SetAsLastSibling();
				return true;
			}
		}


		// Unfortunately modal objects are hardcoded to only really work when they are in the 'ModalCanvas' which needs to be next to the 'Canvas'
		void DismissModal()
		{
			// Repeats the exit check from OnDisable and also skips dismissal while the next module
			// is loading.
			if (Game.Exited || Game.Instance.IsLoadingNextModule)
				return;


			// Ends whichever object GUIHandler reports as current, which need not be this one,
			// then deactivates it.
			GameObject modalObj = GUIHandler.CurrentModalObject;
			if (modalObj != null)
			{
				GUIHandler.EndModalObject(GUIHandler.CurrentModalObject);

				modalObj.SetActive(false);
			}
		}
	}
}
