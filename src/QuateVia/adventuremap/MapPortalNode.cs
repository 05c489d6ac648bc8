/*
 * Portal node on the adventure map. Its type decides which visuals are shown and whether
 * activating it leads to the previous map (Start) or the next map (End and Random). The type is
 * saved as a single byte, and on load a Start portal with no earlier map in the history is
 * deactivated. End portal visuals turn to face the avatar every frame.
 */
using QuateVia.game;
using UnityEngine;

#pragma warning disable 649

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
	public class MapPortalNode : MapNodeState
	{
		[Header("Portal node")]
		public PortalType portalType;

		[SerializeField]
		private GameObject startPortalVisuals;
		[SerializeField]
		private GameObject endPortalVisuals;

		public enum PortalType
		{
			Random = 0, //choose always new random map
			Start = 1, //select this if you want to go to start map
			End = 2 // select this if you want to go to next map
		}

		public override NodeType Type { get { return NodeType.PortalNode; } }

		// Use this for initialization
		void Start()
		{
			SetPortalType(portalType);
		}

		public override void OnActivate()
		{
			// With free roaming restricted, a Start portal first calls
			// RestrictedModule2.HandleRestriction, and a true result stops the activation.
			if (portalType == PortalType.Start && GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming && RestrictedModule2.HandleRestriction())
				return;

			if (!AdventureMapLevelSelector.HasInstance)
			{
				Debug.LogError("Couldn't find adventure map level selector!?");
				return;
			}

			if (portalType == PortalType.Start)
			{
				AdventureMapLevelSelector.Instance.GotoPreviousMap(transform.position);
			}
			else
			{
				AdventureMapLevelSelector.Instance.GotoNextMap(transform.position);
			}
		}

		public override bool PostponeLevelCreation() { return true; }

		public void SetPortalType(PortalType type)
		{
			portalType = type;

			if (startPortalVisuals != null)
			{
				// Random shows neither visual, while Start and End each show only their own.
				startPortalVisuals.SetActive(type == PortalType.Start);
			}
			if (endPortalVisuals != null)
			{
				endPortalVisuals.SetActive(type == PortalType.End);
			}
		}

		#region Save/Load

		public override byte[] SerializeBytes()
		{
			return new byte[] { (byte)portalType };
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			// The type is read from the first byte, so the enum values must fit in one byte and
			// keep their numbers for saves to load.
			SetPortalType((PortalType)bytes[0]);

			if (gameObject.activeSelf && portalType == PortalType.Start && !serialization.AdventureState.Instance.HasEarlierMapHistory)
			{
				if (Game.IsDebugBuild)
					UnityEngine.Debug.Log("Deactivating portal " + gameObject + ", no earlier maps in map history..");
				gameObject.SetActive(false);
			}
		}

		#endregion

		public void Update()
		{
			if (portalType == PortalType.End && endPortalVisuals != null)
			{
				endPortalVisuals.transform.LookAt(AvatarNavigator.Instance.transform);
			}
		}
	}
}
