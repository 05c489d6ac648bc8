/*
 * Builds and tears down one level of the ladder game from pieces supplied by trialResources, which
 * must be set before InitFloor or Clear is called. Awake creates the ladder list and hides the
 * object. InitFloor shows the object and creates the left and right walls, using the top variants
 * on the last floor. It then adds a floor strip and, except on the last floor, a centred row of
 * LadderCount ladders, and finally sets IsInitialized. Sizes and positions are given in logical
 * units through SetLogicalSize, with logicalHeight as the full floor height. Clear returns every
 * piece to trialResources and resets IsInitialized.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.sound;

namespace QuateVia.ingame.laddergame
{

	public class Floor : MonoBehaviour
	{
		private GameObject wallLeft;
		private GameObject wallRight;
		[HideInInspector]
		public GameObject floor;

		public IList<GameObject> ladders;		
		protected uint ladderCount;
		public uint LadderCount
		{
			get { return ladderCount; }
			set { ladderCount = value; }
		}
		/// <summary>
		/// Stays at -1 until a value is assigned.
		/// </summary>
		protected int floorId = -1;
		public int FloorId
		{
			get { return floorId; }
			set { floorId = value; }
		}

		public bool IsInitialized {
			get;
			private set;
		}

		protected bool lastFloor;

		public bool IsLastFloor
		{
			get { return lastFloor; }
			set { lastFloor = value; }
		}

	    public TrialResources trialResources { get; set; }

		void Awake()
		{
			ladders = new List<GameObject>();
			// Starts hidden. Only InitFloor makes the floor visible.
			gameObject.SetActive(false);
		}

		public void Clear()
		{
			trialResources.Free (wallLeft);
			trialResources.Free (wallRight);
			trialResources.Free (floor);
            // The fields are nulled after freeing, so the floor keeps no references to pieces it
            // has returned.
            wallLeft = null;
            wallRight = null;
            floor = null;
			for(int i=0;i<ladders.Count;i++)
			{
				trialResources.Free (ladders[i]);
			}
			ladders.Clear ();
			IsInitialized = false;
		}

        /// <summary>
        /// Rescales so the renderer's bounds match newSize, deriving a zero component from the
        /// other. Example: bounds 2 wide at scale 1 with newSize (1, 0) give newX = 0.5, and newY
        /// is 0.5 with keepAspectRatio or 1 without it. Both zero, or no Renderer, leaves the
        /// object unchanged.
        /// </summary>
        public static void SetLogicalSize(GameObject go, Vector2 newSize, bool keepAspectRatio = true)
		{
			Renderer rend = go.GetComponent<Renderer>();
			if (rend != null)
			{
				var spriteSize = rend.bounds.size;
				var newX = go.transform.localScale.x * (newSize.x / spriteSize.x);
				var newY = go.transform.localScale.y * (newSize.y / spriteSize.y);
				if(newSize.x == 0)
				{
					if(newSize.y == 0)
						return;
					if(keepAspectRatio)
						newX = newY;
					else
						newX = 1;
				}
				else if(newSize.y == 0)
				{
					if(keepAspectRatio)
						newY = newX;
					else
						newY = 1;
				}
                go.SetScaleX(newX);
				go.SetScaleY(newY);
			}
		}

        void HandleFloorResize(GameObject floor, float oldAr, float newAr)
        {
            Vector3 newScale = floor.transform.localScale;
            // Keeps the floor width proportional to the aspect ratio. Going from 4/3 to 16/9
            // multiplies scale x by about 1.33.
            newScale.x *= newAr/oldAr;
            floor.transform.localScale = newScale;
        }

        public const float logicalHeight = 0.666666666f;

        public void InitFloor()
        {
			gameObject.SetActive(true);
			// Wall creation
			wallLeft = trialResources.CreateWall(IsLastFloor? TrialResources.WallType.WallTopLeft : TrialResources.WallType.WallLeft, transform);
			wallLeft.SetObjectLayer(ObjectLayer.GameInstructions_01);
			wallRight = trialResources.CreateWall(IsLastFloor? TrialResources.WallType.WallTopRight : TrialResources.WallType.WallRight, transform);
			wallRight.SetObjectLayer(ObjectLayer.GameInstructions_01);

			//fit walls on screen
			SetLogicalSize(wallLeft, new Vector3(0, logicalHeight * (IsLastFloor? 0.5f : 1)), true);
			SetLogicalSize(wallRight, new Vector3(0, logicalHeight * (IsLastFloor? 0.5f : 1)), true);
            wallLeft.SetLogicalPosition(-1f, 0);
            wallRight.SetLogicalPosition(1f, 0);

            // Walls move -0.001 in z and the floor +0.001, so walls and floor never share the same
            // depth.
            wallLeft.transform.Translate(new Vector3(0, 0, -0.001f));
            wallRight.transform.Translate(new Vector3(0, 0, -0.001f));

			// Floor creation
			floor = trialResources.CreateFloor(transform);
			floor.SetObjectLayer(ObjectLayer.GameInstructions_01);
			SetLogicalSize(floor, new Vector2(0f, logicalHeight * 0.2f), true);
			var newScaleX = 1.95f;
		    // Scale x becomes 1.95 divided by the current logical width. For example, a width of
		    // 1.3 gives a scale of 1.5.
		    floor.SetScaleX(newScaleX / floor.GetLogicalWidth());
			// Places the floor half its own logical height below logicalHeight / 2.
			floor.SetLogicalPositionY(logicalHeight/2.0f - floor.GetLogicalHeight() * 0.5f);
			//move it upward a little to prevent the floors from intersecting
			floor.transform.Translate(new Vector3(0,0,0.001f));

            // attach this method because the floor will be the first element to receive the window resize callback
            var resizeListener = floor.GetComponent<GameObjectResolutionChangeListener>();
            resizeListener.EventHandler += HandleFloorResize;

            //Ladders creation
            if (!IsLastFloor)
            {
                const float spaceBetween = 0.5f; // space between the ladders, in percent of maximum space
                // Counts from 1 to LadderCount, so a count of 0 creates no ladders.
                for (int i = 1; i <= LadderCount; i++)
                {
                    GameObject go = trialResources.CreateLadder(transform);
                    go.transform.parent = transform;
                    go.SetObjectLayer(ObjectLayer.GameInstructions_01);
                    SetLogicalSize(go, new Vector2(0, logicalHeight * 1.2f), true);
                    // Ladders hang below the strip, offset by -1.25 times the floor's logical
                    // height.
                    go.SetLogicalPositionY(floor.GetLogicalHeight() * (-1.25f));
                    var width = go.GetLogicalWidth();
                    // Centres the row: its total span is n·w + (n − 1)·0.5, and each next ladder
                    // shifts by w + 0.5. Example: with n = 2 and w = 0.3, the first ladder sits at
                    // -0.55 + 0.15 = -0.4 and the second at 0.4.
                    var spaceFromCentre = ((width + spaceBetween) * LadderCount - spaceBetween) * (-0.5f) + width * 0.5f + (width + spaceBetween) * (i - 1);
                    go.SetLogicalPositionX(spaceFromCentre);
                    go.transform.Translate(new Vector3(0, 0, -0.01f));
                    ladders.Add(go);
                }
            }

            IsInitialized = true;
        }
	}
}
