/*
 * Keeps lists of interchangeable head, brow, ear and eye objects for the avatar and shows one
 * entry each of heads, brows and ears at a time. The Activate methods turn the chosen entry on and
 * every other entry in that list off, then record the index so the GetActive methods and
 * GetEyeVerticalLimit can read it. The Hide methods turn a whole list off but leave the recorded
 * index unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar {
	/// <summary>
	/// The avatar's presets of head, eyes, ears and brows.
	/// </summary>
	public class NewAvatarCustomization : MonoBehaviour
	{
        public List<GameObject> heads, brows, ears, eyes;

		[Space]
		public GameObject body;

		[Space]
		public UnityEngine.Playables.PlayableAsset levelBookOpenSequence;
		public UnityEngine.Playables.PlayableAsset levelBookCloseSequence;
		public Transform levelBook;

		/// <summary>
		/// These start at 0, so before any Activate call the getters return the first entry of each
		/// list.
		/// </summary>
		private int activeHeadIndex = 0;
		private int activeBrowsIndex = 0;
		private int activeEarsIndex = 0;


		/// <summary>
		/// The index is stored unchecked, so it must lie within heads for GetActiveHead and the eye
		/// limit to work as expected.
		/// </summary>
		public void ActivateHead(int index)
		{
			for ( int i = 0; i < heads.Count; i++ )
				heads[i].SetActive(i == index);

			activeHeadIndex = index;
		}

		public GameObject GetActiveHead()
		{
			return heads[activeHeadIndex];
		}

		/// <summary>
		/// Different nose types require the eyes to look up or down by a different amount.
		/// </summary>
		public float GetEyeVerticalLimit()
		{
            // Keyed on the recorded head index. For example, head 4 gives 12.5, heads 3 and 5 give
            // 15, and heads 0, 2 or any unlisted index fall to 25.
            switch (activeHeadIndex)
            {
                default:
                    return 25;
                case 1:
                    return 20;
                case 3:
                case 5:
                    return 15;
				case 4:
					return 12.5f;
            }
        }


		public void ActivateBrows(int index)
		{
			for ( int i = 0; i < brows.Count; i++ )
				brows[i].SetActive(i == index);

			activeBrowsIndex = index;
		}

		public GameObject GetActiveBrows()
		{
			return brows[activeBrowsIndex];
		}


		public void ActivateEars(int index)
		{
			for ( int i = 0; i < ears.Count; i++ )
				ears[i].SetActive(i == index);

			activeEarsIndex = index;
		}

		public GameObject GetActiveEars()
		{
			return ears[activeEarsIndex];
		}


		public void HideHeads()
		{
			foreach ( GameObject head in heads )
				head.SetActive(false);
		}


		public void HideEars()
		{
			foreach ( GameObject ear in ears )
				ear.SetActive(false);
		}

		public void HideBrows()
		{
			foreach ( GameObject brow in brows )
				brow.SetActive(false);
		}
	}
}
