using UnityEngine;
using UnityEngine.Events;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
	/// <summary>
	/// Manages the color choosers and sets the avatar for them
	/// </summary>
	public class ColorChoosers : MonoBehaviour
	{
		/// <summary>
		/// Avatar GameObject. Needed by choosers.
		/// </summary>
		[SerializeField]
		protected PlayerAvatar avatar;
	
		[SerializeField]
		private bool useESCHandler;
		[SerializeField]
		private UnityEvent onESCPressedEvent;
		
		/// <summary>
		/// Assigns avatar to all child color choosers
		/// </summary>
		private void Awake()
		{
			// The skin chooser is not a BaseColorChooser, so it needs its avatar assigned
			// separately from the loop below.
			SkinColorChooser skinChooser = GetComponentInChildren<SkinColorChooser>();
			skinChooser.avatar = avatar; 

			// Fetch all child color choosers and assign our avatar gameobject to them.
			BaseColorChooser[] colorChoosers = GetComponentsInChildren<BaseColorChooser>();
			foreach( BaseColorChooser chooser in colorChoosers )
			{
				chooser.avatar = avatar;
			}
		}
		
		private void OnEnable()
		{
			if (useESCHandler)
			{
				// Subscribing on enable and removing on disable keeps at most one handler
				// registered while this object is active.
				GInput.OnEscapePressedEvent += OnEscPressed;
			}
		}
		
		private void OnDisable()
		{
			if (useESCHandler)
			{
				GInput.OnEscapePressedEvent -= OnEscPressed;
			}
		}
		
		/// <summary>
		/// Returning true reports the Escape press as handled, so nothing else should react to it.
		/// </summary>
		private bool OnEscPressed()
		{
			if (useESCHandler)
			{
				if ( onESCPressedEvent != null )
					onESCPressedEvent.Invoke();
					
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Gives every child chooser the player whose unlocked colours it should list.
		/// </summary>
		internal void SetPlayer( Player player )
		{
			BaseColorChooser[] colorChoosers = GetComponentsInChildren<BaseColorChooser>();
			foreach ( BaseColorChooser chooser in colorChoosers )
			{
				chooser.playerData = player;
			}
		}
	}
}
