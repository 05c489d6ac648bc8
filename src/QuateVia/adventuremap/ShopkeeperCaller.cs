/*
 * Summons the shopkeeper to this object's position shortly after it starts, then deletes this
 * dynamic map object. An existing shopkeeper that is not flying away is reused. Otherwise a new
 * one is spawned 35 units away and 10 up at a random angle, with up to 20 angles tried to find a
 * clear terrain line of sight. The shopkeeper then moves here and its shop progress increases.
 */
using QuateVia.adventuremap.serialization;
using System.Collections;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class ShopkeeperCaller : MonoBehaviour
    {
        public GameObject shopKeeperPrefab;

        bool used;

        float speed;

        public void Start()
        {
            // The used flag keeps a second call to Start from launching the summon again.
            if (used)
            {
                return;
            }
            used = true;
            StartCoroutine(CallShopKeeper());
        }

        public IEnumerator CallShopKeeper()
        {
            yield return new WaitForSeconds(0.1f);
            Shopkeeper shopKeeper = FindObjectOfType<Shopkeeper>();
            if (shopKeeper != null)
            {
                if (shopKeeper.flyingAway)
                {
                    shopKeeper = null;
                }

            }
            if (shopKeeper == null)
            {
                //For quests where the Quest is ending away from the shopkeeper
                shopKeeper = Instantiate(shopKeeperPrefab).GetComponent<Shopkeeper>();

                for (int i = 0; i < 20; i++)
                {

                    float flyAwayAngle = Random.Range(0, Mathf.PI * 2);
                    float flyAwayRange = 35;

                    shopKeeper.transform.position = transform.position + new Vector3(Mathf.Sin(flyAwayAngle) * flyAwayRange, 10, Mathf.Cos(flyAwayAngle) * flyAwayRange);

                    //Test for obstables between objects

                    Vector3 dir = shopKeeper.transform.position - transform.position;
                    // The ray starts 0.2 units above this object and stops at the spawn point. If
                    // all 20 tries hit terrain, the last position is kept.
                    if (!Physics.Raycast(transform.position + new Vector3(0, 0.2f, 0), dir, dir.magnitude, 1 << LayerMask.NameToLayer("Terrain")))
                        break;
                }
            }
            shopKeeper.MoveHere(transform.position);
            shopKeeper.IncreaseShopProgress();
            AdventureMap.Instance.DeleteMapObject(GetComponent<DynamicMapObject>().mapObjectID);
            Destroy(gameObject);

        }
    }
}
