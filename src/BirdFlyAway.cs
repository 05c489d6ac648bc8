/*
 * Makes a map bird leave, either by flying off in a widening spiral or by hopping away from the
 * player's avatar, and then hides it. Both paths set the flown flag and strip the parent's click
 * handler and collider, so the bird can't be clicked again. The flag is saved as a version int
 * followed by a bool. On load, a flown bird loses its clickables and is hidden at once, with no
 * animation. Flying also opens the quest completion banner with a coin reward type when a level
 * selector exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using QuateVia.adventuremap.serialization;
using QuateVia.adventuremap;

public class BirdFlyAway : SaveableScript
{
    bool flown;

    private void OnEnable()
    {
    }

    public void Fly()
    {
        flown = true;
        StartCoroutine(FlyInternal());
        DeleteClickables();

        if (AdventureMapLevelSelector.HasInstance)
            QuestCompletionBanner.Open(3, QuestAsset.QuestRewardType.Coins);
    }

    public void Walk()
    {
        flown = true;
        StartCoroutine(WalkInternal());
        DeleteClickables();
    }

    IEnumerator WalkInternal()
    {
        // The direction points from the avatar to the bird and is flattened after normalising, so
        // it can be shorter than one unit when the two stand at different heights.
        Vector3 direction = -(AvatarNavigator.Instance.transform.position - transform.position).normalized;
        direction.y = 0;
        Quaternion targetAngle = Quaternion.LookRotation(-direction, Vector3.up);
        int terrainLayer = 1 << LayerMask.NameToLayer("Terrain");

        Renderer renderer = GetComponentInChildren<Renderer>();

        float alpha = 2.5f;

        float time = 0f;
        float hiddenTime = 0f;
        // The loop exits only after the bird has been off-screen long enough. While visible,
        // hiddenTime stays put, so the loop keeps running.
        while (hiddenTime < 1)
        {
            time -= Time.deltaTime;
            // Time counts down, and the absolute sine makes the speed pulse between 0 and 2 units
            // per second, in step with the hops.
            transform.position += direction * Time.deltaTime * Mathf.Abs(Mathf.Sin(time * 2) * 2);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetAngle, Time.deltaTime * 300);

            RaycastHit hit;   
            if (Physics.Raycast(transform.position, Vector3.down, out hit, 15, terrainLayer))
            {
                // The bird is snapped to any terrain within 15 units below and lifted 1 to 3 units
                // above the hit point, which makes the hop.
                transform.position = hit.point + new Vector3(0, 1 + Mathf.Abs(Mathf.Sin(time*2)) * 2, 0);
            }

            // Alpha starts at 2.5, falls 0.4 per second and is capped at 1. Fading therefore
            // begins after about 3.75 seconds and reaches zero at 6.25 seconds.
            alpha -= Time.deltaTime * 0.4f;
            renderer.material.color = new Color(1, 1, 1, System.Math.Min(1,alpha));

            if (!renderer.isVisible)
            {
                hiddenTime += Time.deltaTime;
            }

            yield return null;
        }
        gameObject.SetActive(false);
    }

    void DeleteClickables()
    {
        // Acts on the parent object, which holds the click handler and collider for this bird.
        transform.parent.GetComponent<MapObjectClickable>().enabled = false;
        Destroy(transform.parent.GetComponent<Collider>());
    }


    IEnumerator FlyInternal()
    {
        // Runs for six seconds. Each second the heading turns one radian and horizontal speed
        // grows by one, while height rises 2 units per second, so the path spirals outward and
        // upward.
        float time = 6;
        float speed = 1;
        float angle = transform.eulerAngles.y;
        while (time > 0)
        {
            time -= Time.deltaTime;
            transform.position += new Vector3(Mathf.Sin(angle) * speed, 2, Mathf.Cos(angle) * speed) * Time.deltaTime;
            // The angle is in radians; Rad2Deg converts it to degrees, and 180 is added to face
            // the direction of travel.
            transform.eulerAngles = new Vector3(0, Mathf.Rad2Deg * angle + 180, 0);
            angle += Time.deltaTime;
            speed += Time.deltaTime;
            yield return null;
        }


        gameObject.SetActive(false);
    }

    public override byte[] SerializeBytes()
    {

        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {

                // Layout is an int version of 0 followed by the flown bool, and DeserializeBytes
                // reads them in the same order.
                writer.Write(0);
                writer.Write(flown);



            }

            return stream.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (MemoryStream stream = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                try
                {
                    int version = reader.ReadInt32();
                    flown = reader.ReadBoolean();

                    if (flown)
                    {
                        DeleteClickables();
                        gameObject.SetActive(false);

                    }

                }
                catch (System.Exception e)
                {
                    // If reading fails, the error is logged and the bird keeps whatever state was
                    // read before the failure.
                    Debug.LogException(e);
                }
            }
        }
    }
}
