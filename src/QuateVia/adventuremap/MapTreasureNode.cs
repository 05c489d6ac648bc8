/*
 * Treasure chest node that pays out once, as cards or money, and then turns into a solid obstacle.
 * A Random type is resolved to one of the two with equal odds each time the chest is opened. The
 * opened flag is saved as one byte; loading an opened chest restores its open animation state and
 * obstacle without paying out again.
 */
using QuateVia.adventuremap.serialization;
using QuateVia.treasure;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapTreasureNode : MapNodeState, IPathBlockingObject
    {
        private enum TreasureType
        {
            Random = -1,
            Cards = 0,
            Money = 1
        }

        [Header("Treasure Node")]
        [SerializeField]
        private TreasureChest treasureScript;

        private bool isOpened = false;
        [SerializeField]
        private TreasureType treasureType;
        [SerializeField]
        private int moneyAmountMin = 50;
        [SerializeField]
        private int moneyAmountMax = 200;

        public override NodeType Type => NodeType.TreasureNode;

        /// <summary>
        /// The early return on isOpened ensures that points and rewards are handed out only once.
        /// </summary>
        public void OpenTreasure()
        {
            if (isOpened)
            {
                return;
            }

            // PointsCounter.Increase(1000) is called even when no level selector exists, and that
            // case grants no other reward.
            PointsCounter.Increase(1000);
            if (AdventureMapLevelSelector.HasInstance)
            {
                TreasureType useType = treasureType;
                if (useType == TreasureType.Random)
                    useType = Random.value < 0.5f ? TreasureType.Cards : TreasureType.Money;

                switch (useType)
                {
                    case TreasureType.Cards:
                        treasureScript.GiveCards();
                        break;
                    case TreasureType.Money:
                        GiveMoney();
                        break;
                }
            }
            else
            {
                treasureScript.animator.CrossFade("Open", 0.0f);
                treasureScript.GetFluff().SetActive(false);
            }

            isOpened = true;
            SetOpenedObstacle();
        }

        private void GiveMoney()
        {
            treasureScript.OpenChest();
            // Unity's integer Random.Range excludes its maximum, so with the defaults the raw
            // amount is 50 to 199 before conversion.
            int amount = ShopContents.ConvertCardPrice(Random.Range(moneyAmountMin, moneyAmountMax), null, CardPriceCategory.TRASH, false);
            ErrorLog.LogWithoutConsole("Giving money from treasure chest: " + amount);
            GemSpawner gemSpawner = GetComponent<GemSpawner>();
            // Without a GemSpawner, the chest still opens, but no gems appear.
            if (gemSpawner != null)
                gemSpawner.SpawnRewardGems(amount);
        }

        public override bool PostponeLevelCreation()
        {
            return isOpened;
        }

        private void SetOpenedObstacle()
        {
            // Turns the obstacle into a carving box so that navigation routes around the opened
            // chest, and disables clicking on it.
            var navmeshObstacle = GetComponent<NavMeshObstacle>();
            navmeshObstacle.shape = NavMeshObstacleShape.Box;
            navmeshObstacle.size = new Vector3(2.0f, 2.1f, 2.5f);
            navmeshObstacle.center = new Vector3(0.0f, 0.9f, 0.3f);
            navmeshObstacle.carving = true;

            MapObjectClickable clickable = GetComponent<MapObjectClickable>();
            if (clickable != null)
            {
                clickable.enabled = false;
            }
        }

        public void UnblockPath()
        {
        }

        public bool BlocksPathUntilActivated()
        {
            return false;
        }

        public override byte[] SerializeBytes()
        {
            byte[] data = new byte[] { isOpened ? (byte)1 : (byte)0 };
            return data;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Restores only the opened look; the rewards are not granted again.
            isOpened = (bytes[0] == 1);

            if (isOpened)
            {
                treasureScript.animator.Play("Opened");
                treasureScript.GetFluff().SetActive(false);
                SetOpenedObstacle();
            }
        }
    }
}
