/*
 * Gives gem rewards from a scene object. It plays an optional sound, asks the level selector's
 * CollectibleRewards to spawn flying gems from spawnTransform, and adds the amount to the player's
 * coins. The balance is read before it changes, so CollectibleRewards receives the previous
 * balance and can animate the counter up to the new one.
 */
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class GemSpawner : MonoBehaviour
    {
        public Transform spawnTransform;
        public AudioClip spawnSound;
        public float spawnDelay = 0.0f;
        [SerializeField]
        [Tooltip("If true, gems will fly around the avatar, otherwise around the spawner object.")]
        private bool spawnAroundAvatar = false;

        public void GiveGemReward()
        {
            // The reward is the converted price for a base of 10 in the LOW category.
            var amount = ShopContents.ConvertCardPrice(10, null, CardPriceCategory.LOW, false);
            SpawnRewardGems(amount);
        }

        public void SpawnRewardGems(int amount)
        {
            if (AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.collectibleRewards != null)
            {
                if (spawnSound != null)
                {
                    SoundEngine.Instance.Play(spawnSound);
                }

                var avatarPos = spawnAroundAvatar ? AvatarNavigator.Instance.transform.position : spawnTransform.position;
                AdventureMapLevelSelector.Instance.collectibleRewards.SpawnCollectibles(
                    player.PlayerHandler.CurrentPlayer.progress.CoinCount,
                    amount,
                    spawnTransform.position,
                    avatarPos,
                    spawnDelay);
            }
            // Coins are credited even when no level selector or CollectibleRewards exists. In that
            // case no gems appear.
            if (player.PlayerHandler.CurrentPlayer != null)
            {
                player.PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(amount);
            }
        }
    }
}
