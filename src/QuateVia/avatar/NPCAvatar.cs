using QuateVia.player;
using UnityEngine;

namespace QuateVia.avatar
{
	/*
	 * NPCAvatar.cs
	 * Avatar for non-playable characters
	 */

	//This Script should be placed on a gameobject in the scene
	//Additionally, a model with an animator is required
	public class NPCAvatar : BaseAvatar
	{
		public NPCAvatarSettings npcAvatarSettings;
		public bool disableAnimatorEvents = true;

		protected override void Awake()
		{
			// Settings fall back to one on this object, created if absent, so Awake never sees
			// null.
			if (npcAvatarSettings == null)
			{
				npcAvatarSettings = GetComponent<NPCAvatarSettings>();
				if (npcAvatarSettings == null)
				{
					npcAvatarSettings = gameObject.AddComponent<NPCAvatarSettings>();
				}
			}
			// Must be set before base.Awake, which reads the customization.
			avatarCustomization = npcAvatarSettings;

			//Initialize
			base.Awake();

			//Disable animation events because we don't use them.
			Animator animator = ModelInstance.GetComponent<Animator>();
			if (animator != null && disableAnimatorEvents)
			{
				animator.fireEvents = false;
			}
		}
	}
}
