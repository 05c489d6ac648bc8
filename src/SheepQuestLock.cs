/*
 * Draws the sheep toward this lock: AttractSheep points an awake WalkAroundQuest walker at this
 * object, and a coroutine checks once a second until the walker is close, then shows particles and
 * puts the walker to sleep.
 */
using System.Collections;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using UnityEngine;

public class SheepQuestLock : MonoBehaviour
{
    public ParticleSystem particles;
    private SheepQuestIntro sheep;

    private WalkAroundQuest walker;

    public void AttractSheep()
    {
        sheep = FindObjectOfType<SheepQuestIntro>();
        walker = sheep.GetComponent<WalkAroundQuest>();
        // Nothing happens when the sheep has no walker or the walker is not awake.
        if (walker != null && walker.IsWake())
        {
            StartCoroutine(ReachedTarget(walker));
            walker.target = GetComponent<IdentifiableMapObject>();
            walker.StopDistance = 0.1f;
        }
    }

    private IEnumerator ReachedTarget(WalkAroundQuest walker)
    {
        for (;;)
        {
            yield return new WaitForSeconds(1);
            Vector3 diff = transform.position - walker.transform.position;
            diff.y = 0;
            // Distance is measured on the ground plane; a squared value under 2.5 means closer
            // than about 1.58 units.
            if (diff.sqrMagnitude < 2.5f)
            {
                particles.gameObject.SetActive(true);
                // The particles show for two seconds before the walker sleeps and the loop ends.
                yield return new WaitForSeconds(2);
                walker.Sleep(true);
                break;
            }
        }
    }

}
