/*
 * Drives a shop character on the adventure map: clicking it opens the shop scene, optionally after
 * a greeting line, and after a purchase it waits, then flies off and destroys itself. MoveHere
 * walks it to a target with a coroutine. Serialization stores that target and the remaining
 * fly-away time, so a reload walks it back and resumes the countdown.
 */
using System.Collections;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
	public class Shopkeeper : SaveableScript
	{
		//Stores Shopkeeper Inventory Prefab
		public ShopInventory shopInventoryPrefab;
		private Coroutine navigatingToHome;
		private Vector3 targetPosition;
		internal bool flyingAway;
		private float flyAwayTimer;
		/// <summary>
		/// Set from outside after a purchase; the first Shopkeeper whose Update sees it consumes it
		/// and starts its own 40 second countdown.
		/// </summary>
		internal static bool boughtSomething = false;

		/// <summary>
		/// False once the fly-away has begun, so OpenShop ignores clicks; MoveHere sets it again.
		/// </summary>
		private bool canEnter = true;

		//Opens ShopScreen.cs and sets global shopInventory
		public void OpenShop()
		{
			if (!canEnter)
				return;
			ShopScreen.shopInventory = shopInventoryPrefab;

			int shopProgress = ShopInventory.GetShopProgress(shopInventoryPrefab.name);
			Debug.Log(shopProgress);

			// At shop progress 1 a greeting line is shown from the right side, and the scene
			// changes when that conversation ends.
			if (shopProgress == 1)
			{
				QuestState.DisplayQuestText("[R]Moi! Minä myyn mitä vaan. Tule katsomaan!", null, gameObject, delegate
				{
					AdventureMapLevelSelector.Instance.SaveAndChangeScene(
						SceneName.ShopScreen,
						false,
						true,
						AvatarNavigator.Instance.transform.position);
				});
			}
			else
			{
				AdventureMapLevelSelector.Instance.SaveAndChangeScene(
					SceneName.ShopScreen,
					false,
					true,
					AvatarNavigator.Instance.transform.position);
			}
		}

		public void Update()
		{
			if (boughtSomething)
			{
				flyAwayTimer = 40f;
				boughtSomething = false;
			}
			// The countdown pauses while the avatar is heading to this shopkeeper or any
			// conversation is open.
			if (flyAwayTimer > 0)
			{
				var conversingWithShopKeeper = ConversationSystem.HasInstance
											   && ConversationSystem.Instance.gameObject.activeInHierarchy
											   && ConversationSystem.Instance.enabled;
				var navigatingToShopKeeper = AvatarNavigator.Instance.GetNavigationTargetClickable() != null
											 && AvatarNavigator.Instance.GetNavigationTargetClickable().gameObject == gameObject;
				if (!navigatingToShopKeeper && !conversingWithShopKeeper)
				{
					flyAwayTimer -= Time.deltaTime;
					// On expiry the map object is removed from the map before the fly-away
					// animation plays.
					if (flyAwayTimer <= 0)
					{
						canEnter = false;
						AdventureMap.Instance.DeleteMapObject(GetComponent<DynamicMapObject>().mapObjectID);
						boughtSomething = false;
						StartCoroutine(FlyAway());
					}
				}
			}
		}

		private IEnumerator FlyAway()
		{
			if (navigatingToHome != null)
			{
				StopCoroutine(navigatingToHome);
				navigatingToHome = null;
			}

			var renderer = GetComponentInChildren<Renderer>();

			flyingAway = true;
			transform.GetComponent<MapObjectClickable>().enabled = false;
			Destroy(transform.GetComponent<Collider>());
			// Clicks and collisions are cut off. After half a second it spirals upward, rising 2
			// units per second, turning its heading 1 radian per second and gaining 1 unit of
			// horizontal speed each second.
			yield return new WaitForSeconds(0.5f);

			var speed = 1.0f;
			var angle = transform.eulerAngles.y * Mathf.Deg2Rad;
			var time = 0f;
			while (time < 2.0f)
			{
				transform.position += new Vector3(Mathf.Sin(angle) * speed, 2f, Mathf.Cos(angle) * speed) * Time.deltaTime;
				transform.eulerAngles = new Vector3(0, angle * Mathf.Rad2Deg, 0);

				angle += Time.deltaTime * 1.0f;
				speed += Time.deltaTime;
				// Only time spent off screen counts, so the object is destroyed after 2 seconds
				// out of view.
				if (!renderer.isVisible)
					time += Time.deltaTime;
				yield return null;
			}

			Destroy(gameObject);
		}

		internal void IncreaseShopProgress()
		{
			var shopInventory = shopInventoryPrefab.name;
			ShopInventory.AdvanceShopProgress(shopInventory);
		}

		internal void MoveHere(Vector3 position)
		{
			this.targetPosition = position;
			canEnter = true;
			if (navigatingToHome != null)
				StopCoroutine(navigatingToHome);
			navigatingToHome = StartCoroutine(NavigateTo(position));
		}

		private IEnumerator NavigateTo(Vector3 position)
		{
			var renderer = GetComponentInChildren<Renderer>();

			Vector3 target = position;
			var time = 0f;

			// Each frame moves a deltaTime share of the remaining distance, ten times faster once
			// it is off screen after 2 seconds; it stops within a squared distance of 0.2 and then
			// faces the avatar.
			while ((transform.position - target).sqrMagnitude > 0.2f)
			{
				var speed = 1.0f;
				if (!renderer.isVisible && time > 2.0f)
				{
					speed = 10f;
				}
				transform.LookAt(target, Vector3.up);
				transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 1.0f * speed);
				time += Time.deltaTime;
				yield return null;
			}

			GetComponent<MapObjectClickable>().FaceAvatar();

			yield return null;
		}

		/// <summary>
		/// Layout: int version (1), the target position as a Vector3, then the remaining fly-away
		/// time as a float.
		/// </summary>
		public override byte[] SerializeBytes()
		{
			var version = 1;

			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter bw = new BinaryWriter(ms))
			{
				bw.Write(version);
				bw.Write(targetPosition);
				bw.Write(flyAwayTimer);

				return ms.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(bytes))
			using (BinaryReader br = new BinaryReader(ms))
			{
				try
				{
					var version = br.ReadInt32();
					targetPosition = br.ReadVector3();
					// Restoring the position restarts the walk toward it and re-enables entering.
					MoveHere(targetPosition);
					if (version >= 1)
					{
						flyAwayTimer = br.ReadSingle();
					}
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}
	}
}
