/*
 * Colours a sprite trial object by state: the front colour seen on Awake is restored on every
 * activation, and disabling darkens it.
 */
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
	public class TrialColorObject : SpriteTrialObject
	{
        const float colorValueDecrement = 0.5f;
        Color colorOnAwake;

		public override TrialItem Item
		{
			get { return base.Item; }
			set
			{
				base.Item = value;
				if(value != null && !string.IsNullOrEmpty(value.Image))
				{
					// Items with an image drop the back sprite.
					BackSprite = null;
				}
			}
		}
        protected override void Awake()
        {
            base.Awake();
            colorOnAwake = FrontSpriteColor;
        }

        protected override void Activate()
        {
            base.Activate();
            FrontSpriteColor = colorOnAwake;
        }

        protected override void Disable()
		{
			base.Disable();
            // Each RGB channel drops by 0.5, clamped at 0, with alpha unchanged, e.g. (0.9, 0.4,
            // 0.2) becomes (0.4, 0, 0).
            FrontSpriteColor = new Color(Mathf.Clamp(FrontSpriteColor.r - colorValueDecrement, 0, 1),
                                         Mathf.Clamp(FrontSpriteColor.g - colorValueDecrement, 0, 1),
                                         Mathf.Clamp(FrontSpriteColor.b - colorValueDecrement, 0, 1),
                                         FrontSpriteColor.a);
		}
	}
}
