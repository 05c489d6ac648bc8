/*
 * Declares shared avatar types: bit-flag equipment slots, body parts, facial blend shapes and
 * expressions, plus two interfaces, one for scaling callbacks and one for reading gender, colors
 * and equipped items.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using QuateVia.avatar.customization;
using QuateVia.player;
using QuateVia.ingame.stargame;

namespace QuateVia.avatar
{
    /// <summary>
    /// Each slot is a distinct power of two, so several slots combine with bitwise OR into one
    /// value, and none (0) means no slot.
    /// </summary>
    [System.Flags]
    public enum AvatarSlot
    {
        none = 0,
        hair = 1,
        hat = 2,
        shirt = 4,
        hands = 8,
        pants = 16,
        feet = 32,
        leftHandItem = 64,
        rightHandItem = 128,
        facialHair = 256,
        faceItem = 512,
        shoes = 1024,
        gloves = 2048,
        head = 4096,
        belt = 8192
    }

    [System.Serializable]
    public enum AvatarBodyPart : byte
    {
        Avatar = 0,
        Head
    }

	/// <summary>
	/// Values count up from 0 in declaration order, which is not the same order as the Expression
	/// names.
	/// </summary>
	public enum BlendShape
	{
		BlendShapeBlink = 0,
		BlendShapeLaugh,
		BlendShapeAngry,
		BlendShapeSurprised,
		BlendShapePerplexed,
		BlendShapeDisappointed,
		BlendShapeSad,
		BlendShapeShout,
	}

	public enum Expression
	{
		Normal, Laugh, Sad, Disappointed, Angry, Surprised, Nervous
	}

	public interface IAvatarScaler
	{
		/// <summary>
		/// scaleMul is passed by ref, so an implementer can change the multiplier in place for the
		/// given body part.
		/// </summary>
		bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart);
		void OnAvatarScaleFinished();
	}

	public interface IAvatarCustomization
	{
		event BaseAvatar.AvatarChangedListener genderChangedListener;
		event BaseAvatar.AvatarChangedListener colorChangedListener;

		Gender Gender { get; }
		Color SkinColor { get; }
		Color HairColor { get; }
		Color ClothesColor { get; }
		Color PantsColor { get; }
		List<int> GetEquippedItems();
	}
}
