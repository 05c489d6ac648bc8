/*
 * Static helpers that block UI input while modal objects are open and switch off tagged buttons or
 * canvas groups on request. Modal objects sit in a list with the newest last, and a separate depth
 * counter decides when to act. Only the first BeginModalObject and the matching last
 * EndModalObject switch the registered raycasters and GInput.inputEnabled. Raycasters must be
 * passed to RegisterRaycaster before a modal begins, or they are not disabled. All state is static
 * and shared across scenes until ResetStacks clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ui
{
	public class GUIHandler : MonoBehaviour
	{		
		/// <summary>
		/// Push order is kept, so the last entry is the current modal object.
		/// </summary>
		private static List<GameObject> modalObjects = new List<GameObject>();
		private static List<StoredRayCaster> raycasters = new List<StoredRayCaster>();
		/// <summary>
		/// Net count of true minus false assignments to DisabledUIObjects, floored at 0. For
		/// example, true, true, false leaves 1, so the buttons stay disabled.
		/// </summary>
		private static int uiStack = 0;
		/// <summary>
		/// Only new objects raise this depth, while every EndModalObject lowers it.
		/// </summary>
		private static int modalObjectStack = 0;
		private static GUIHandler instance;
		
		public static bool DisabledUIObjects
		{
			get
			{
				return uiStack > 0;
			}
			set
			{
				// Each assignment counts, so two true sets need two false sets before the buttons
				// work again.
				SetUIObjectsEnabled (value);
			}
		}
		
		public static GameObject CurrentModalObject
		{
			get
			{
				if (modalObjects.Count > 0)
					return modalObjects[modalObjects.Count - 1];
				
				return null;
			}
			
			private set
			{
				// A null value pops the top entry, and a non-null value pushes.
				if (value == null)
				{
					if (modalObjects.Count > 0)
						modalObjects.RemoveAt(modalObjects.Count - 1); // pop
				}
				else
				{
					modalObjects.Add(value); // push
				}
			}
		}
		
		public static bool HasModalObject
		{
			get
			{
				return modalObjectStack > 0;
			}
		}
		
		public class StoredRayCaster
		{
			public BaseRaycaster rayCaster;
			public bool wasEnabled;

			public StoredRayCaster(BaseRaycaster rayCaster)
			{
				this.rayCaster = rayCaster;
				// This first snapshot is overwritten when the first modal begins.
				wasEnabled = rayCaster.enabled;
			}
		}
		
		public static void BeginModalObject(GameObject modalObject)
		{
			// The duplicate guard keeps one object from raising the depth twice.
			if (modalObjects.Contains(modalObject))
				return; // already added
			
			CurrentModalObject = modalObject;
			modalObjectStack++;
			
			// Only the outermost modal disables. At depth 2 or more the raycasters are already
			// off.
			if (modalObjectStack == 1)
			{
				// Disable all raycasters
				for (int i = 0; i < raycasters.Count; i++)
				{
					StoredRayCaster r = raycasters[i];
					if (r.rayCaster != null)
					{
						// The state is re-read here so that raycasters that were already off stay
						// off when the modal ends.
						r.wasEnabled = r.rayCaster.enabled;
						if (r.rayCaster.enabled)
						{
							r.wasEnabled = r.rayCaster.enabled; 
							r.rayCaster.enabled = false;	
						}
					}
				}
				
				GInput.inputEnabled = false;
			}
		}
		
		public static void EndModalObject(GameObject modalObject)
		{
			// Only closing the last open modal restores anything. At depth 2 this call just lowers
			// the counter.
			if (modalObjectStack == 1)
			{
				// Re-enable all raycasters
				GameObject uGUIHolder = FindUGUIHolder();
				// Raycasters are restored only if a holder is found, but input is re-enabled
				// either way.
				if (uGUIHolder != null)
				{
					for (int i = 0; i < raycasters.Count; i++)
					{
						StoredRayCaster r = raycasters[i];
						if (r.wasEnabled)
						{
							if (r.rayCaster != null)
								r.rayCaster.enabled = true;
						}
					}
				}

				GInput.inputEnabled = true;
			}
			
			// If the object is not in the list, the top entry is popped instead.
			if (!modalObjects.Remove(modalObject))
				CurrentModalObject = null;
			modalObjectStack = Mathf.Max(0, modalObjectStack - 1);
		}
		
		public static void ResetStacks()
		{
			// uiStack is left untouched, and raycasters are not re-enabled.
			raycasters.Clear();
			modalObjects.Clear();
			modalObjectStack = 0;
		}
		
		public static GameObject FindUGUIHolder()
		{
			// The lookup tries the tag first, then two names. If none match, it logs an error and
			// returns null.
			GameObject g = GameObject.FindGameObjectWithTag("uGUI Holder");
			if (g == null)
				g = GameObject.Find("uGUI Holder");
			if (g == null)
				g = GameObject.Find("Level uGUI Holder");
			if (g == null)
				Debug.LogError("uGUI Holder not found");
			
			return g;
		}
		
		private static void SetUIObjectsEnabled(bool value)
		{
			uiStack = Mathf.Max(uiStack + (value ? 1 : -1), 0);
			bool disabled = uiStack > 0;

			SetGUIButtonsDisabled(disabled);
		}

		public static void SetGUIButtonsDisabled(bool disabled)
		{
			// Buttons with this tag are switched through CanvasGroup.interactable, and those with
			// the older tag through SetClickable.
			GameObject[] buttonObjects = GameObject.FindGameObjectsWithTag("GraphoButton_New");
			foreach (GameObject button in buttonObjects)
			{
				CanvasGroup group = button.AddOrGetComponent<CanvasGroup>();
				group.interactable = !disabled;
			}
			
			buttonObjects = GameObject.FindGameObjectsWithTag("GraphoButton");
			foreach (GameObject button in buttonObjects)
			{
				button.SetClickable(!disabled);
			}
		}
		
		private static GUIHandler Instance
		{
			get
			{
				GameObject guiHandlerObject = null;
				// The instance is cached. If no object is named GUIHandler, the prefab is loaded
				// and renamed so that later lookups find it, and it is kept across scene loads.
				if (instance == null)
				{
					guiHandlerObject = GameObject.Find("GUIHandler");
					if (guiHandlerObject != null)
					{
						instance = guiHandlerObject.GetComponent<GUIHandler>();
					}
				}
				
				if (instance == null)
				{
					if (guiHandlerObject == null)
					{
						guiHandlerObject = (GameObject)Instantiate(Resources.Load("GUI/GuiHandler"));
						guiHandlerObject.name = "GUIHandler";
						DontDestroyOnLoad(guiHandlerObject);
						
						Game.PersistentObject.AddChild(guiHandlerObject);
					}
					
					instance = guiHandlerObject.GetComponent<GUIHandler>();
				}
				
				return instance;
			}

		}
		
		public struct StoredCanvas
		{
			public CanvasGroup canvasGroup;
			public bool wasInteractable;
			public bool wasBlocking;
			public float alpha;
		}
		
		public static StoredCanvas[] DisableCanvases(bool makeInvisible = false) 
		{
			CanvasGroup[] canvasGroups = FindObjectsOfType<CanvasGroup>();
			// The snapshot is index-aligned with the groups found and should be passed unchanged
			// to RestoreCanvases.
			StoredCanvas[] stored = new StoredCanvas[canvasGroups.Length];
			for(int i = 0; i < canvasGroups.Length; i++)
			{
				CanvasGroup canvas = canvasGroups[i];
				
				StoredCanvas sc = new StoredCanvas()
				{
					canvasGroup = canvas
					, wasBlocking = canvas.blocksRaycasts
					, wasInteractable = canvas.interactable
					, alpha = canvas.alpha
				};
				stored[i] = sc;
				
				// Alpha is saved before it is zeroed, so restoring brings it back.
				if(makeInvisible)
					canvas.alpha = 0;
				
				canvas.interactable = false;
				canvas.blocksRaycasts = false;
			}
			return stored;
		}
		
		public static void RestoreCanvases(StoredCanvas[] canvasGroups)
		{
			foreach(var canvas in canvasGroups)
			{
				canvas.canvasGroup.alpha = canvas.alpha;
				canvas.canvasGroup.blocksRaycasts = canvas.wasBlocking;
				canvas.canvasGroup.interactable = canvas.wasInteractable;
			}
		}
		
		public static void RegisterRaycaster(BaseRaycaster raycaster)
		{
			foreach (StoredRayCaster sr in raycasters)
			{
				// Duplicates are matched by reference. The enabled state is captured at
				// registration.
				if (sr.rayCaster == raycaster)
					return;
			}
			
			raycasters.Add(new StoredRayCaster(raycaster));
		}
	}
}
