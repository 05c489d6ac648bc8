/*
 * Button handler that applies the avatar customization, finding the module in Start if none was
 * assigned.
 */
using UnityEngine;

namespace QuateVia.avatar.customization
{
	public class ApplyAvatarButton : MonoBehaviour
	{
		public PlayerAvatarCustomization module;

		void Start()
		{
			if( module == null )
			{
				module = GameModule.FindModule().GetComponent<PlayerAvatarCustomization>();
			}
		}

		public void OnClick()
		{
			module.Apply();
		}
	}
}
