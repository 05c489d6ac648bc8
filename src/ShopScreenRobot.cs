/*
 * Drives the shop screen automatically by clicking random clickables once the card inventory is
 * ready. Each enable starts RunRobot, which waits on WaitForInventoryToLoad and then clicks in a
 * loop while the component stays enabled.
 */
using QuateVia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopScreenRobot : Robot
{

    public ShopScreen shop;

    public void OnEnable()
    {
        StartCoroutine(RunRobot());
    }

    private IEnumerator WaitForInventoryToLoad()
    {
        if (shop.cardSelector.ShopCards.currentCards == null ||
            shop.cardSelector.ShopCards.currentCards.Count == 0)
        {
            bool readyToShop = false;
            shop.cardSelector.ShopCards.ShopCardsChangedListeners += new ShopContents.ShopCardsChangedDelegate((cards) =>
            {
                readyToShop = true;
            });

            long loopLimit = 0;
            while (!readyToShop)
            {
                loopLimit += 1;
                // After about 101 frames with no cards-changed event, the wait gives up and
                // RunRobot goes on clicking anyway.
                if (loopLimit > 101)
                {
                    Debug.LogError("Shop inventory loading timed out.");
                    yield break;
                }
                yield return null;
            }
        }
    }

    public IEnumerator RunRobot()
    {
        // Wait for the shop to be ready do, do stuff
        yield return StartCoroutine(WaitForInventoryToLoad());

        while (enabled)
        {
            ClickRandomClickable();
            // About one time in ten, a second click follows one frame later. Each pass then pauses
            // for a random 0 to 0.5 seconds.
            if (Random.Range(0f, 1f) < 0.1f)
            {
                yield return null;
                ClickRandomClickable();
            }

            yield return new WaitForSeconds(Random.Range(0, 0.5f));
        }
    }

}
