/*
 * Builds a pile of coin sprites under this object, split into one to three stacks, and can fade
 * coins away one at a time. Setting CoinCount or CoinRimHeight rebuilds the whole pile through
 * UpdateCoins, which destroys all children and fills the nested _coins list with new instances.
 * FadeCoins is a coroutine that works on that same list, always taking the top coin of the tallest
 * stack and lowering _coinCount without a rebuild. Rebuilding happens only in play mode.
 */
using Candlelight;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinStacker : MonoBehaviour {
	public const float DEFAULT_COIN_FADE_OUT_TIME = 0.1f;

	public GameObject coinPrefab;

	[SerializeField, PropertyBackingField("CoinCount")]
	private int _coinCount = 0;
	public int CoinCount {
		get { return _coinCount; }
		set {
			if (CoinCount != value) {
				UpdateCoins(value);
			}
		}
	}

	[SerializeField, PropertyBackingField("CoinRimHeight")]
	private float _coinRimHeight = 1f;
	public float CoinRimHeight {
		get { return _coinRimHeight; }
		set {
			if (_coinRimHeight != value) {
				_coinRimHeight = value;
				UpdateCoins(CoinCount);
			}
		}
	}

	/// <summary>
	/// Outer list is one entry per stack; each inner list holds that stack's coins bottom to top,
	/// so FadeCoins treats the last element as the top coin.
	/// </summary>
	private List<List<GameObject>> _coins = new List<List<GameObject>>();

	public IEnumerator FadeCoins(int count, float fadeOutTime = DEFAULT_COIN_FADE_OUT_TIME) {
		count = Mathf.Clamp(count, 0, _coinCount);

		if (count > 0) {
			for (int i = 0; i < count; ++i) {
				int stackIndex = 0;
				// Picks the tallest stack; on a tie the lower index wins, so stacks shrink evenly
				// from the left of the list.
				for (int j = stackIndex + 1; j < _coins.Count; ++j) {
					if (_coins[j].Count > _coins[stackIndex].Count) {
						stackIndex = j;
					}
				}

				int coinIndex = _coins[stackIndex].Count - 1;
				var coin = _coins[stackIndex][coinIndex];

				var color = coin.GetComponentInChildren<SpriteRenderer>().color;
				color.a = 0f;

				int tweenID = GoKitLite.instance.colorTo(coin.transform, fadeOutTime, color, "_Color").setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

				// Waits for the alpha tween to finish before destroying, so each coin fades fully
				// and coins fade one after another.
				while (GoKitLite.instance.isTweenActive(tweenID)) {
					yield return null;
				}

				Destroy(coin);
				_coins[stackIndex].RemoveAt(coinIndex);
				// Writes the backing field directly because the CoinCount setter would rebuild the
				// pile.
				_coinCount--;
			}
		}
	}

	private void UpdateCoins(int coinCount) {
		_coinCount = coinCount;

		if (Application.isPlaying) {
			// Clears every child, including the stack containers, before building a fresh pile.
			for (int i = transform.childCount - 1; i >= 0; --i) {
				Destroy(transform.GetChild(i).gameObject);
			}

			if (coinCount > 0) {
				// We'll aim to have a number of stacks equal to about a third of the coins, but won't have more than MAX_STACKS
				// or fewer than MIN_COINS_PER_STACK
				const int MAX_STACKS = 3;
				const int MIN_COINS_PER_STACK = 3;
				// Example: 10 coins gives 9 / 3 = 3 stacks, 7 coins gives 2, and 4 coins gives 1
				// after the clamp.
				int numStacks = (coinCount - 1) / MIN_COINS_PER_STACK;
				numStacks = Mathf.Clamp(numStacks, 1, MAX_STACKS);

				int coinsPerStack = coinCount / numStacks;

				var coinBounds = coinPrefab.GetComponent<SpriteRenderer>().bounds;
				coinBounds.size = new Vector3(coinBounds.size.x, CoinRimHeight, coinBounds.size.z);

				_coins = new List<List<GameObject>>(numStacks);
				int numCoinsPlaced = 0;
				for (int i = 0; i < numStacks; ++i) {
					int layerIndex = i;
					// Spreads stacks outward in pairs. With 3 stacks the offsets are -1, 1 and 0
					// (left, right, centre), and the side stacks sit one rim height above the
					// centre. With 2 stacks the offsets are -1 and 1, giving x of ±0.25 coin
					// width, and the left stack is raised one rim.
					int offset = ((layerIndex & 1) == 0 ? -1 : 1) * ((numStacks / 2) - (layerIndex / 2));
					float xOffset = (coinBounds.size.x * 0.75f * offset) - Mathf.Sign(offset) * ((numStacks & 1) != 0 ? 0f : coinBounds.extents.x);
					float yOffset = Mathf.Abs((offset >= 1 && (numStacks & 1) == 0 ? 1 : 0) - offset) * coinBounds.size.y;

					var pos = new Vector3(xOffset, yOffset);

					var coinStack = new GameObject("Coin Stack " + i);
					coinStack.transform.parent = transform;
					coinStack.transform.localPosition = pos;

					int maxCoins = coinCount;
					if (numStacks > 1) {
						// The last stack takes whatever the earlier stacks left. Earlier stacks
						// get coinsPerStack plus a random -2..2 but never fewer than three. For
						// example, 10 coins give coinsPerStack 3.
						if (i == numStacks - 1) {
							maxCoins = coinCount - numCoinsPlaced;
						}
						else {
							int randomness = RandRange.RandInt(-2, 2);
							maxCoins = Mathf.Max(coinsPerStack + randomness, MIN_COINS_PER_STACK);
						}
					}

					_coins.Add(new List<GameObject>(maxCoins));

					for (int j = 0; j < maxCoins; j++) {
						Vector3 offsetVec = Vector3.zero;
						// About half the coins get a horizontal jitter of up to 10% of the coin
						// width so the stack looks uneven.
						if (RandRange.RandFloat(0f, 1f) > 0.5f) {
							offsetVec = new Vector3(coinBounds.size.x, 0f) * RandRange.RandFloat(-0.1f, 0.1f);
						}
						GameObject coin = Instantiate(coinPrefab);
						// Sorting order rises with every coin placed across all stacks, so higher
						// coins and later stacks draw over earlier ones.
						coin.GetComponent<SpriteRenderer>().sortingOrder = numCoinsPlaced++;
						coin.transform.parent = coinStack.transform;
						coin.transform.localPosition = new Vector3(0f, coinBounds.size.y * j, 0f) + offsetVec;
						_coins[i].Add(coin);
					}
				}
			}
		}
	}
}
