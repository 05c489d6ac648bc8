/*
 * Runs a climbing trial game in which a robot climber moves up a cliff by grabbing rocks that
 * carry the answer items. Start lays out the obstacles and a grid of rocks plus seeded random
 * extras, then starts the first trial after a short intro. GenerateTrial puts the answer items on
 * free rocks around the camera. ItemSelected makes the climber grab the chosen rock and climb on
 * when that was the only correct choice. Update keeps the camera on the climber and moves rocks
 * and obstacles that drop below the screen back up above it. The ending routine either climbs to
 * the cliff top and flies away, or plays a short boring ending.
 */
using QuateVia.game;
using QuateVia.levels;
using QuateVia.avatar;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Prime31.GoKitLite;
using System;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.climbinggame
{
	public class ClimbingGame : BaseTrialGame
	{
		/// <summary>
		/// Exposes blend shape 0 of the wings mesh as a property so the ending can animate it
		/// through a FloatTweenProperty by the name "RoboWingsShut". It needs roboWingsMesh to be
		/// set, which Start only does when the wings are found.
		/// </summary>
		public float RoboWingsShut
		{
			get { return roboWingsMesh.GetBlendShapeWeight(0); }
			set { roboWingsMesh.SetBlendShapeWeight(0, value); }
		}
		
		[UnityEngine.HeaderAttribute("Climbing Game")]
		public Climber monkeyRobot;
		[SerializeField]
		private Transform floorObj;
		[SerializeField]
		private GameObject cliffTop;
		[SerializeField]
		private Transform petTopPos;
		[SerializeField]
		private Transform petSpawner;
		public Transform sunLight;
		public SoundSet rockBreakingSounds;

		[UnityEngine.SerializeField]
		private SegmentedBackground backgroundSegments;

		[SerializeField]
		private bool animateEndingClimbWithTween;

		[SerializeField]
		private GameObject cloudSystem;

		[UnityEngine.HeaderAttribute("Rocks")]
		[UnityEngine.SerializeField]
		private GameObject[] rockPrefabs;
		[UnityEngine.SerializeField]
		private Transform rocksHolder;
		/// <summary>
		/// Number of extra rocks placed at random after the fixed grid.
		/// </summary>
		[UnityEngine.SerializeField]
		private int rockAmount = 20;
		/// <summary>
		/// Rock columns span grid x from -rockAreaWidth to +rockAreaWidth. Rocks sit 2 world units
		/// apart, so a width of 2 covers x from -4 to 4.
		/// </summary>
		[UnityEngine.SerializeField]
		private int rockAreaWidth = 2;
		[UnityEngine.SerializeField]
		private int rockAreaHeight = 2;
		[UnityEngine.SerializeField]
		private float rockPosVariance;
		/// <summary>
		/// Seeds the MersenneTwister used for the extra rocks, so their cells and offsets come out
		/// the same on every run.
		/// </summary>
		[UnityEngine.SerializeField]
		private int rockPatternSeed;
		[UnityEngine.HeaderAttribute("Obstacles")]
		[UnityEngine.SerializeField]
		private GameObject[] obstaclePrefabs;
		[UnityEngine.SerializeField]
		private Transform obstacleHolder;

		private List<GameObject> rocks = new List<GameObject>();
		private List<GameObject> obstacles = new List<GameObject>();
		private Camera mainCam;
		private float cameraVelocity;
		[SpaceAttribute]
		[UnityEngine.SerializeField]
		private float cameraTrackingSmooth = 0.2f;
		private Vector3 screenTopLeft;
		/// <summary>
		/// Vertical gap between consecutive obstacles, both at spawn and when an obstacle is moved
		/// back up.
		/// </summary>
		private const float OBSTACLE_SPACING = 15f;
		private bool cameraFollowsPlayer = true;
		private List<ClimbTrialObject> trialObjects = new List<ClimbTrialObject>();
		private int correctReactionIndex;
		private SkinnedMeshRenderer roboWingsMesh;
		/// <summary>
		/// The index into this array is the quadrant number shared by FindQuadrantForPos and the
		/// climber's limb calls: 0 up-left, 1 up-right, 2 down-left, 3 down-right.
		/// </summary>
		internal readonly Vector2Int[] quadrantDirections = new Vector2Int[]
		{
			new Vector2Int(-1, 1),
			new Vector2Int(1, 1),
			new Vector2Int(-1, -1),
			new Vector2Int(1, -1),
		};

		/// <summary>
		/// Builds a standalone level with four raw content items and a minimum of four items per
		/// trial.
		/// </summary>
		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = new GameLevel("ClimbingGame");
			level.AddContentRawData("a");
			level.AddContentRawData("e");
			level.AddContentRawData("i");
			level.AddContentRawData("o");
			level.settings.adaptationSettings.minItems = 4;
			level.settings.adaptationSettings.AddAdaptationParam(QuateVia.adaptation.PseudoRandomAdaptation.AdaptationParams.itemOccurs, 5);
			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Start()
		{
			base.Start();
			
			mainCam = Camera.main;

			// The climber gets its game reference before its Init call further down, which runs
			// only after the rocks exist.
			monkeyRobot.GameModule = this;

			Transform wings = playerAvatar.transform.FindTransformInChildren("RoboWings");
			if (wings != null)
			{
				roboWingsMesh = wings.GetComponent<SkinnedMeshRenderer>();
				// Blend shape 0 is set to full weight and the renderer is hidden. The success
				// ending shows the wings and tweens this weight to 0.
				roboWingsMesh.SetBlendShapeWeight(0, 100);
				roboWingsMesh.enabled = false;
			}
			else
			{
				Debug.LogError("Didn't find RoboWings!");
			}

			cliffTop.SetActive(false);
			cloudSystem.SetActive(false);

			// Each obstacle prefab is instantiated once, in shuffled order, stacked upward from y
			// = 10. For example, with three prefabs they land at y 10, 25 and 40.
			List<GameObject> obstaclePrefabsCopy = new List<GameObject>(obstaclePrefabs);
			obstaclePrefabsCopy.Shuffle();
			float posY = 10;
			for (int i = 0; i < obstaclePrefabsCopy.Count; i++)
			{
				var obstaclePrefab = obstaclePrefabsCopy[i % obstaclePrefabsCopy.Count];
				var obstacle = Instantiate(obstaclePrefab, obstacleHolder);
				var obstaclePos = new Vector3();
				// The integer Random.Range excludes its upper bound, so a width of 2 gives x in
				// -2..2.
				obstaclePos.x = Random.Range(-rockAreaWidth, rockAreaWidth + 1);
				obstaclePos.y = posY;
				obstaclePos.z = obstaclePrefab.transform.position.z;
				obstacle.transform.position = obstaclePos;
				obstacles.Add(obstacle);
				
				posY += OBSTACLE_SPACING;
			}

			MersenneTwister rockRand = new MersenneTwister(rockPatternSeed);
			
			// spawn all rocks to a grid to guarantee full map coverage and spawn new ones in the same pattern every time
			// we just toggle off one if there's an obstacle on its place
			int rockPrefabOffset = Random.Range(0, rockPrefabs.Length);
			HashSet<int> occupiedRockSlots = new HashSet<int>();
			int x, y;
			for (y = 0;  y < rockAreaHeight; y += 2)
			{
				for (x = -rockAreaWidth; x <= rockAreaWidth; x += 2)
				{
					// Slot number for the cell. For example, with width 2, x = 1 and y = 0 give
					// slot 0*4 + 1 + 2 = 3. The random pass below uses the same formula to avoid
					// reusing a cell.
					int rockSlot = y * rockAreaWidth * 2 + x + rockAreaWidth;
					// find overlapping obstacles
					bool rockActive = true;
					foreach (var obstacle in obstacles)
					{
						var area = obstacle.GetComponent<ClimbObstacle>().GetObstacleArea();
						// Unit square centred on the cell's unscaled grid position, tested against
						// each obstacle's area.
						Rect rockArea = new Rect(new Vector2(x * 2 - 0.5f, y * 2 - 0.5f), Vector2.one);
						if (area.Overlaps(rockArea))
						{
							rockActive = false;
							break;
						}
					}

					// A rock covered by an obstacle is still created but left inactive. It stays
					// in the rocks list, so Update can turn it on again once it is moved somewhere
					// free.
					occupiedRockSlots.Add(rockSlot);
					GameObject rock = SpawnRock(x, y, null, rockPrefabOffset);
					rock.SetActive(rockActive);
				}
			}

			// spawn the rest with random positions (even overlapping)
			for (int i = 0; i < rockAmount; i++)
			{
				bool rockOccupied = false;
				bool rockActive = true;
				int newX = 0, newY = 0;
				int newRockSlot;
				int cntr = 0;
				do
				{
					newX = RandRange.RandInt(rockRand, -rockAreaWidth, rockAreaWidth + 1);
					// RandInt gives 0..rockAreaHeight-1, so after subtracting 1 the rows run from
					// -1 to rockAreaHeight-2.
					newY = RandRange.RandInt(rockRand, 0, rockAreaHeight) - 1;
					newRockSlot = newY * rockAreaWidth * 2 + newX + rockAreaWidth;
					rockOccupied = occupiedRockSlots.Contains(newRockSlot);
					if (!rockOccupied)
					{
						// find overlapping obstacles
						foreach (var obstacle in obstacles)
						{
							var area = obstacle.GetComponent<ClimbObstacle>().GetObstacleArea();
							Rect rockArea = new Rect(new Vector2(newX * 2 - 0.5f, newY * 2 - 0.5f), Vector2.one);
							if (area.Overlaps(rockArea))
							{
								rockActive = false;
								break;
							}
						}
					}

					if (rockOccupied)
						continue;
					break;
				} while (++cntr < 100);

				occupiedRockSlots.Add(newRockSlot);
				// Passing rockRand gives these rocks a random offset of length rockPosVariance.
				// Grid rocks get null and sit exactly on their cell.
				GameObject rock = SpawnRock(newX, newY, rockRand, rockPrefabOffset);
				rock.SetActive(rockActive);
			}
			
			monkeyRobot.Init();
			
			itemBehaviour.itemEvents.ItemSelectedEvent += ItemSelected;

			// During the intro the camera catches up slowly (smooth time 1.5) while
			// levelAnimPlaying is true. After 2 seconds the configured smoothing is restored and
			// the first trial starts.
			var camSmooth = cameraTrackingSmooth;
			cameraTrackingSmooth = 1.5f;
			levelAnimPlaying = true;
			EventScheduler.Instance.ScheduleEvent(() =>
			{
				levelAnimPlaying = false;
				cameraTrackingSmooth = camSmooth;
				PlayLevelInstructionsAndStartTrial();
			}, 2f);
		}

		protected internal override List<QuateVia.adaptation.TrialItem> GenerateTrial()
		{
			// ensure correct sorting in trialItemFactory.createItem() (based on screen space)
			List<QuateVia.adaptation.TrialItem> items = new List<QuateVia.adaptation.TrialItem>(this.activeTrial.Items);

			List<TMP_Text> textFields = new List<TMP_Text>();

			Vector3 camPos = mainCam.transform.position;
			// Viewport corners are projected onto the z = 0 plane using the camera's distance
			// along z. The results bound the visible area that rocks are filtered against.
			screenTopLeft = mainCam.ViewportToWorldPoint(new Vector3(0, 1, -camPos.z));
			Vector3 screenBottomRight = mainCam.ViewportToWorldPoint(new Vector3(1, 0, -camPos.z));
			float visibleWidth = screenBottomRight.x - screenTopLeft.x;
			float visibleHeight = screenTopLeft.y - screenBottomRight.y;

			// try to position the items in different (but random) locations to make it look cleaner
			// 1) find all potential rocks that are near the player
			var availableRocks = new List<GameObject>(this.rocks);
			availableRocks.Shuffle();
			List<Transform> availableSpotsCopy = new List<Transform>();
			Vector3 playerPos = monkeyRobot.transform.position;
			// A rock qualifies if it is active, at least 3 units above the screen bottom, at least
			// 1.5 units inside the top and sides, at least 2.5 units from the climber, not held
			// near its position, and at least 2 units (squared distance 4) from every rock already
			// accepted.
			foreach (var rock in availableRocks)
			{
				bool tooNearPlace = false;
				Transform rockTs = rock.transform;
				Vector3 rockPos = rockTs.position;
				if (!rock.activeSelf)
					continue;
				if (rockPos.y < screenBottomRight.y + 3)
					continue;
				if (rockPos.y > screenTopLeft.y - 1.5f)
					continue;
				if (rockPos.x < screenTopLeft.x + 1.5f)
					continue;
				if (rockPos.x > screenBottomRight.x - 1.5f)
					continue;
				if ((rockPos - playerPos).sqrMagnitude < (2.5f * 2.5f))
					continue;
				if (monkeyRobot.IsGrabbingNearPos(rockTs.position, 1))
					continue;
				foreach (var copyPlace in availableSpotsCopy)
				{
					if ((copyPlace.position - rockPos).sqrMagnitude < 4)
					{
						tooNearPlace = true;
						break;
					}
				}

				if (tooNearPlace)
					continue;
				// add rock as pos array
				availableSpotsCopy.Add(rockTs);
			}

			// ensure target is in the beginning
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0 && items[i].isTarget)
				{
					var temp = items[i];
					items.RemoveAt(i);
					items.Insert(0, temp);
				}
			}

			
			foreach (var place in availableSpotsCopy)
			{
				// found place found for an item
				Debug.DrawLine(place.position, playerPos, Color.yellow, 5);
			}

			trialObjects.Clear();
			// Item anchors go around an ellipse centred on the camera, starting at a random angle.
			// For example, four items sit 90 degrees apart.
			float trialPosDegreeStep = Mathf.PI * 2 / items.Count;
			float trialPosRad = Random.value * Mathf.PI * 2;
			
			foreach (var item in items)
			{
				ClimbTrialObject trialObj = trialItemFactory.CreateItem(item) as ClimbTrialObject;
				trialObj.GameModule = this;
				trialObj.transform.localScale = trialItemFactory.ItemPrefab.transform.localScale;
				trialObjects.Add(trialObj);
				textFields.Add(trialObj.text);
				trialObj.gameObject.AddEventListener<MouseClickedEvent>(this.itemBehaviour.ItemClicked);
				trialObj.GetComponent<ClimbTarget>().AttachedRock = null;

				// the generated item positions are a spiral in a circle pattern while each step rotates the available circle
				float halfX = visibleWidth * 0.75f * 0.5f;
				float halfY = visibleHeight * 0.6f * 0.5f;
				float trialPosX = Mathf.Cos(trialPosRad) * halfX;
				float trialPosY = Mathf.Sin(trialPosRad) * halfY;
				Vector3 trialPos = new Vector3(camPos.x + trialPosX, camPos.y + trialPosY, 0);

				// Each anchor snaps to the nearest remaining accepted rock, which is then removed
				// so no two items share a rock. Once the list is empty, items stay on the ellipse
				// point with a random variant from 0 to 4.
				if (availableSpotsCopy.Count > 0)
				{
					// find closest rock to position
					float minScore = float.MaxValue;
					int minIndex = -1;
					for (int i = 0; i < availableSpotsCopy.Count; i++)
					{
						float score = (availableSpotsCopy[i].position - trialPos).sqrMagnitude;
						if (score < minScore)
						{
							minScore = score;
							minIndex = i;
						}
					}

					Transform place = availableSpotsCopy[minIndex];
					availableSpotsCopy.RemoveAt(minIndex);
					trialPos = place.position;
					trialObj.GetComponent<ClimbTarget>().AttachedRock = place;
					// The graphics variant comes from the last character of the rock name minus
					// '1', so "Rock3" gives 2. This depends on SpawnRock stripping "(Clone)" from
					// the name.
					int k = place.name[place.name.Length - 1] - '1';
					trialObj.SetGraphicsVariant(k);
				}
				else
				{
					trialObj.SetGraphicsVariant(Random.Range(0, 5));
				}

				// small offset so the stones will always be behind the item
				trialObj.transform.position = trialPos + new Vector3(0, 0, -0.05f); 
				trialObj.AppearAnimation();

				trialPosRad += trialPosDegreeStep;
			}

			ItemTextResizer.NormalizeTextSizeTMP(textFields);

			
			// simulate placements
			Physics2D.autoSimulation = false;
			for (int i = 0; i < 10; i++)
			{
				Physics2D.Simulate(Time.fixedDeltaTime);
			}
			Physics2D.autoSimulation = true;

			SetTrialInstruction();
			
			PlayTrialInstruction();
			
			return items;
		}

		protected override void Update()
		{
			base.Update();
			
			Vector3 camPos = mainCam.transform.position;
			// The camera y smooth-damps toward the climber. Once cameraFollowsPlayer is turned off
			// in the ending, it aims 5 units above the cliff top instead.
			float targetHeight = cameraFollowsPlayer ? this.monkeyRobot.transform.position.y : (cliffTop.transform.position.y + 5);
			camPos.y = Mathf.SmoothDamp(camPos.y, targetHeight, ref cameraVelocity, cameraTrackingSmooth);
			mainCam.transform.position = camPos;

			// relocate obstacles and rocks
			screenTopLeft = mainCam.ViewportToWorldPoint(new Vector3(0, 1, -camPos.z));
			Vector3 screenTopRight = mainCam.ViewportToWorldPoint(new Vector3(1, 1, -camPos.z));
			Debug.DrawLine(screenTopLeft, screenTopRight, Color.white);

			// Anything below this line, 12 units under the camera, is moved back up.
			var bottomY = camPos.y - 12;

			// no longer relocate elements while ending the level
			if (!this.levelEnded)
			{
				foreach (var obstacle in   obstacles)
				{
					var obstacleTs = obstacle.transform;
					Vector3 obstaclePos = obstacleTs.position;
					// An obstacle more than 2 units under bottomY is moved OBSTACLE_SPACING above
					// the highest other obstacle, at a new column. It gets a new variant and
					// rotation while briefly inactive. The search for the highest starts at 0.
					if (obstaclePos.y < bottomY - 2 && obstacle.activeSelf)
					{
						obstacle.SetActive(false);

						// find highest obstacle position
						float highestObstacleY = 0;
						foreach (var obstacle2 in obstacles)
						{
							if (obstacle2 != obstacle)
							{
								if (obstacle2.transform.position.y > highestObstacleY)
								{
									highestObstacleY = obstacle2.transform.position.y;
								}
							}
						}

						obstaclePos.y = highestObstacleY + OBSTACLE_SPACING;
						obstaclePos.x = Random.Range(-rockAreaWidth, rockAreaWidth + 1);
						obstacleTs.position = obstaclePos;
						obstacle.GetComponent<ClimbObstacle>().ApplyVariantAndRotation();
						obstacle.SetActive(true);
					}
				}
			}

			// Only used after the level ends, when it holds the cliff top's height.
			var endingDestruction = this.levelEnded ? cliffTop.transform.position.y : 0;
			foreach (var rock in rocks)
			{
				var rockTs = rock.transform;
				var rockPos = rockTs.position;
				// A rock that drops below bottomY keeps its x and moves to rockAreaHeight above
				// the camera. During the ending, a rock that would land at or above the cliff top
				// minus 0.333 is hidden and left where it was.
				if (rockPos.y < bottomY)
				{
					var rockPosOffset = Random.insideUnitCircle;
					rockPos.y = camPos.y + rockAreaHeight;
					// destruction event
					if (this.levelEnded && rockPos.y >= (endingDestruction - 0.333f))
					{
						rock.SetActive(false);
						continue;
					}

					// rand in free space
					bool occupied = true;
					// "occupied" ends true only when no active obstacle overlaps the rock, and the
					// rock is shown exactly in that case.
					foreach (var obstacle in obstacles)
					{
						if (!obstacle.activeSelf)
							continue;
						var area = obstacle.GetComponent<ClimbObstacle>().GetObstacleArea();
						Rect rockArea = new Rect(new Vector2(rockPos.x - 0.5f, rockPos.y - 0.5f), Vector2.one);
						if (area.Overlaps(rockArea))
						{
							occupied = false;
							break;
						}
					}

					rockTs.position = rockPos;

					rock.SetActive(occupied);
				}
			}


			// disable floor (its only there to not see the blue color far away)
			if (bottomY > floorObj.position.y && floorObj.gameObject.activeSelf)
			{
				floorObj.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Handles a clicked answer. The climber always grabs the item's rock first. It climbs on
		/// only for a correct first answer when at most one clickable target remains; after a wrong
		/// answer it returns to the limb target it held before.
		/// </summary>
		public void ItemSelected(BaseTrialObject item)
		{
			bool correct = item.Item.isTarget;
			// check if more than one possible choice
			var possibleTargetsCnt = trialItemFactory.activeTrialObjects.CountHowMany(i => i.Item.isTarget && i.gameObject.IsClickable());

			var eyeFollower = playerAvatar.GetComponent<EyeFollower>();
			eyeFollower.lookAtPosition = item.transform.position;
			ClimbTrialObject clickObj = (ClimbTrialObject) item;
			// avatar reaction on correct or wrong answer
			if (correct)
			{
				clickObj.CorrectAnswer();

				// Correct first answers alternate the "Correct1" and "Correct2" animation
				// triggers, 0.2 seconds after the click.
				if (trialResult == TrialResult.CorrectOnFirst)
					EventScheduler.Instance.ScheduleEvent(()=> {
						playerAvatar.GetAnimator().SetTrigger("Correct" + (((correctReactionIndex++)%2)+1));
					}, 0.2f);
			}
			else
			{
				clickObj.WrongAnswer();
			}
			
			
			// find selected item position
			int quadrant = FindQuadrantForPos(monkeyRobot.transform.position, item.transform.position);
			// The limb target for that quadrant is saved before the grab, so a wrong answer can
			// restore it.
			Transform previousLimbTarget = monkeyRobot.GetLimbTarget(quadrant);
			bool onlyOneChoice = correct && trialResult == TrialResult.CorrectOnFirst && possibleTargetsCnt <= 1;
			monkeyRobot.GrabClimbTarget(item.GetComponent<ClimbTarget>().AttachedRock, -1);
			// rotate main body
			float posDiffX = item.transform.position.x - monkeyRobot.transform.position.x;
			// The body turns +0.5 toward targets on the left and -0.5 toward targets on the right
			// or straight ahead.
			if (posDiffX < 0)
			{
				monkeyRobot.ChangeBodyRotation(0.5f);
			}
			else
			{
				monkeyRobot.ChangeBodyRotation(-0.5f);
			}

			if (onlyOneChoice)
			{
				// only continue to the next level, if there was only one target
				StartCoroutine(ClimbRoutine(quadrant, 3, true, monkeyRobot.climbAnimDelay, 0.3f));
			}
			else if (!correct && previousLimbTarget != null)
			{
				// if wrong, return to previous target after a delay
				EventScheduler.Instance.ScheduleEvent(() =>
				{
					monkeyRobot.GrabClimbTarget(previousLimbTarget, quadrant);
				}, 0.2f);
			}
		}

		/// <summary>
		/// Keeps levelAnimPlaying true while it runs. It plays repeats climb animations one after
		/// another, waiting for each to finish, and uses the given quadrant only for the first (-1
		/// afterwards). It can then wait until the camera nearly stops (speed at most 0.2), for no
		/// longer than 3 seconds.
		/// </summary>
		IEnumerator ClimbRoutine(int quadrant, int repeats, bool waitForCamera, float climbDelay, float climbWait = 0.3f)
		{
			this.levelAnimPlaying = true;
			for (int i = 0; i < repeats; i++)
			{
				if (i > 0)
				{
					playerAvatar.GetComponent<EyeFollower>().lookAtPosition = this.monkeyRobot.transform.position + Vector3.up * 3;
				}
				monkeyRobot.StartClimbingAnim(climbDelay, quadrant, climbWait);
				quadrant = -1;
				while (monkeyRobot.IsClimbing())
				{
					yield return null;
				}
			}

			if (waitForCamera)
			{
				float safeTimer = 3;
				while (Mathf.Abs(cameraVelocity) > 0.2f && safeTimer > 0)
				{
					safeTimer -= Time.deltaTime;
					yield return null;
				}
			}

			if (this.levelAnimPlaying)
				this.levelAnimPlaying = false;
		}
		
		protected override IEnumerator PlayEndingAnimationRoutine()
		{
			if (!this.levelWasSkipped)
			{
				NewAvatarExpressions expressions = PlayerAvatarExpressions as NewAvatarExpressions;
				EyeFollower follower = playerAvatar.GetComponent<EyeFollower>();
				int num = this.correctTrialsInLevel + this.wrongTrialsInLevel;
				// Success needs at least 70% correct trials. 7 of 10 passes and 6 of 10 fails.
				// With no trials the ratio is 0, which gives the boring ending.
				float correctPercentage = num > 0? this.correctTrialsInLevel / (float)num: 0;
				print("Correct percentage: " + correctPercentage);
				bool success = correctPercentage >= 0.7f;
				if (success)
				{
					// Background segmentation stops, and the cliff top is placed on the upper edge
					// of the last segment. The pet spawner moves onto the top.
					backgroundSegments.enabled = false;
					Transform lastSegment = backgroundSegments.GetLastSegment(out var segmentBounds);
					Vector3 topPos = cliffTop.transform.position.WithY(lastSegment.position.y + segmentBounds.extents.y);
					cliffTop.transform.position = topPos;
					cliffTop.SetActive(true);
					petSpawner.SetParent(petTopPos, false);
					petSpawner.localPosition = Vector3.zero;
					petSpawner.localRotation = Quaternion.identity;
					cloudSystem.SetActive(true);
					foreach (var obstacle in obstacles)
					{
						// Uses the screenTopLeft from the last Update. Obstacles more than 2 units
						// above it are hidden, along with rocks near or above the top.
						if (obstacle.transform.position.y > screenTopLeft.y + 2)
						{
							// disappear for climbing over
							obstacle.SetActive(false);
						}
					}
					foreach (var rock in rocks)
					{
						if (rock.transform.position.y > topPos.y - 0.5f)
						{
							// disappear for obstacles
							rock.SetActive(false);
						}
					}

					if (animateEndingClimbWithTween)
					{
						monkeyRobot.autoGrabNearest = true;
						monkeyRobot.GetComponent<Rigidbody>().isKinematic = true;
						
						// The tween path moves the now kinematic climber to x = 0, 3 units below
						// the top. It takes 0.333 seconds per unit of distance, so 30 units take
						// about 10 seconds.
						Vector3 targetPos = this.monkeyRobot.transform.position.WithXY(0, topPos.y - 3);
						var heightDiff = (targetPos - this.monkeyRobot.transform.position).magnitude;
						float speedTimeMultiplier = 0.333f;
						float moveTime = heightDiff * speedTimeMultiplier;
						follower.lookAtPosition = targetPos;
						var moveAnim = GoKitLite.instance.positionTo(monkeyRobot.transform, moveTime, targetPos).setDelay(0f).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
						while (GoKitLite.instance.isTweenActive(moveAnim.getId()))
						{
							yield return null;
						}
					}
					else
					{
						// The climbing path halves limb smoothing and runs two-climb routines
						// until the climber is within 4 units of the top.
						this.monkeyRobot.limbSmoothTime *= 0.5f;
						
						while (monkeyRobot.transform.position.y < topPos.y - 4)
						{
							// continue climbing till the ending height
							yield return StartCoroutine(this.ClimbRoutine(-1, 2, false, 0f, 0.1f));
						}
					}
					

					// disable grabbing and snap claws on ground
					monkeyRobot.autoGrabNearest = false;
					for (int i = 0; i < 4; i++)
					{
						// All four limbs are released onto points 2 units along z from the body.
						// The climber and its limbs are turned off after 0.5 seconds.
						this.monkeyRobot.SetLimbTarget(i, null, this.monkeyRobot.transform.position + new Vector3(0, 0, 2));
					}

					EventScheduler.Instance.ScheduleEvent(() =>
					{
						this.monkeyRobot.enabled = false;
						this.monkeyRobot.SetLimbsActive(false);
					}, 0.5f);

					if (roboWingsMesh != null)
					{
						roboWingsMesh.enabled = true;
						var tween = new FloatTweenProperty(this, "RoboWingsShut", 0, false);
						GoKitLite.instance.propertyTween(tween, 1f).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
					}

					// fly away
					float flyTime = 4f;
					EventScheduler.Instance.ScheduleEvent(() => { this.cameraFollowsPlayer = false; }, flyTime);
					// The camera follows slowly during the 4-second flight, then switches to the
					// cliff-top target. The avatar's spin tweens to 90 degrees per second in a
					// random direction, starting after 1 second.
					this.cameraTrackingSmooth = 1.5f;
					monkeyRobot.GetComponent<Rigidbody>().isKinematic = true;
					var autoRotation = playerAvatar.gameObject.AddOrGetComponent<AutoRotation>();

					var autoRotTweenProp = new Vector3TweenProperty(autoRotation, "AutoRotationSpeed", Vector3.up * 90 * (Random.value < 0.5f ? 1 : -1));
					var autoRotTween = GoKitLite.instance.propertyTween(autoRotTweenProp, 3f).setDelay(1);

					// The flight goes to a random x within 15 units, 13 units above the top and 3
					// units back along z. It eases in over flyTime.
					Vector3 relPos = new Vector3(Random.Range(-15f, 15f), topPos.y + 13, -3);
					follower.lookAtPosition = relPos;
					var flyTween = GoKitLite.instance.positionTo(monkeyRobot.transform, flyTime, relPos).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);
					while (GoKitLite.instance.isTweenActive(flyTween.getId()))
					{
						yield return null;
					}
				}
				else
				{
					// go into a boring ending
					while (monkeyRobot.IsClimbing())
					{
						yield return null;
					}

					// After the climber stops, animator layer 1 is set to full weight for the
					// "BoringEnding" trigger. The expression turns "Perplexed" after 1 second, and
					// the routine holds for 5 seconds.
					playerAvatar.GetAnimator().SetLayerWeight(1, 1);
					playerAvatar.GetAnimator().SetTrigger("BoringEnding");

					if (expressions != null)
					{
						expressions.expressionTransitionTime = 1;
						EventScheduler.Instance.ScheduleEvent(() =>
						{
							expressions.SetCurrentExpression("Perplexed", 3f);
						}, 1f);
					}

					follower.lookAtPosition = Camera.main.transform.position + new Vector3(0.2f, 0, 0);
					
					yield return new WaitForSeconds(5);
				}
			}
		}
		
		/// <summary>
		/// Items that are falling reset after 2 seconds, whatever delay was requested.
		/// </summary>
		internal override void ResetTrialItemAfterDelay(GameObject o, float delay = 0)
		{
			bool target = o.GetComponent<ClimbTrialObject>().Falling;
			base.ResetTrialItemAfterDelay(o, target ? 2 : delay);
		}		
		
		private GameObject SpawnRock(int x, int y, MersenneTwister rand, int prefabOffset = 0)
		{
			// Prefabs are chosen round-robin. With 3 prefabs, an offset of 1 and 5 existing rocks,
			// (5 + 1) % 3 picks prefab 0.
			var rockPrefab = rockPrefabs[(this.rocks.Count + prefabOffset) % rockPrefabs.Length];
			var rock = Instantiate(rockPrefab, rocksHolder);
			// The offset is a normalized random direction, scaled by rockPosVariance below. With a
			// null generator it is zero.
			Vector2 rockOffset = rand != null? new Vector2(RandRange.RandFloat(rand, -1, 1), RandRange.RandFloat(rand, -1, 1)).normalized: Vector2.zero;
			rock.transform.localPosition = new Vector3(x * 2, y * 2, 0) + rockPrefab.transform.localPosition +
			                               new Vector3(rockOffset.x * rockPosVariance, rockOffset.y * rockPosVariance, 0);
			this.rocks.Add(rock);
			// Strips "(Clone)" so GenerateTrial can read the variant digit from the end of the
			// name.
			rock.name = rock.name.Replace("(Clone)", string.Empty);
			var area = new Rect(new Vector2(rock.transform.position.x - 0.5f, rock.transform.position.y - 0.5f), Vector2.one);
			return rock;
		}
		
		/// <summary>
		/// Zero differences count as positive, so a target straight above the climber is up-right
		/// (1). The four entries cover every sign pair, so the loop always finds a match.
		/// </summary>
		internal int FindQuadrantForPos(Vector3 monkeyPos, Vector3 targetPos)
		{
			Vector3 relativePos = targetPos - monkeyPos;
			int dirX = relativePos.x >= 0 ? 1 : -1;
			int dirY = relativePos.y >= 0 ? 1 : -1;
			for (int i = 0; i < 4; i++)
			{
				var quadrantDir = quadrantDirections[i];
				if (dirX == quadrantDir.x && dirY == quadrantDir.y)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the active rock in the given sign quadrant closest to monkeyPos, skipping rocks
		/// below minY and avoidRock. Returns null if none qualifies.
		/// </summary>
		internal GameObject FindNearestRockInQuadrant(Vector3 monkeyPos, int dirX, int dirY, float minY = 0, Transform avoidRock = null)
		{
			// prefer rocks which are visible on the screen
			float maxY = screenTopLeft.y + 1;
			
			// linear search for now, since rocks are being assigned near the player and stay in quite near to it
			GameObject nearestRock = null;
			float nearestSqrDist = float.MaxValue;
			foreach (var rock in this.rocks)
			{
				Vector3 rockPos = rock.transform.position;
				if (rockPos.y < minY || avoidRock == rock.transform || !rock.activeSelf)
					continue;
				Vector3 relativePos = rockPos - monkeyPos;
				int ddX = relativePos.x >= 0 ? 1 : -1;
				int ddY = relativePos.y >= 0 ? 1 : -1;
				if (ddX == dirX && ddY == dirY)
				{
					float sqrDist = relativePos.sqrMagnitude;
					if (rockPos.y > maxY)
					{
						// Rocks above the visible top plus 1 get their squared excess height
						// added. For example, a rock 2 units above it is scored 4 higher.
						sqrDist += (rockPos.y - maxY) * (rockPos.y- maxY); // prefer lower rocks
					}
					if (sqrDist < nearestSqrDist)
					{
						nearestSqrDist = sqrDist;
						nearestRock = rock;
					}
				}
			}

			return nearestRock;
		}
		
	}
}
