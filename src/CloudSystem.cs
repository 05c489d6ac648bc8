/*
 * Spawns a set number of clouds as children of this object at start, giving each the height band,
 * a sprite and one wind direction before calling its initializer. A Random wind setting is
 * resolved once to Left or Right, so every cloud shares it.
 */
using UnityEngine;

public class CloudSystem : MonoBehaviour
{
    public GameObject cloudPrefab;
    public Sprite[] cloudSprites;
    public int numberOfClouds = 7;
    [Range(0, 1)] public float cloudLevelMin;
    [Range(0, 1)] public float cloudLevelMax = 1f;
    public CloudSystem.WindDirection windDirection;
    public float cloudSpeedMul = 1f;

    private void Start()
    {
        if (cloudPrefab != null && cloudSprites != null && cloudSprites.Length > 0)
        {
            WindDirection windDir = windDirection;
            if (windDir == WindDirection.Random)
            {
                windDir = RandRange.RandBool() ? WindDirection.Left : WindDirection.Right;
            }
            for (int i = 0; i < numberOfClouds; i++)
            {
                GameObject c = Object.Instantiate(cloudPrefab);
                c.transform.parent = transform;
                var cloud = c.GetComponent<Cloud>();
                cloud.MinCloudY = cloudLevelMin;
                cloud.MaxCloudY = cloudLevelMax;
                // Sprites are reused in turn: with 3 sprites, clouds 0 to 6 get sprites
                // 0,1,2,0,1,2,0.
                c.GetComponent<SpriteRenderer>().sprite = cloudSprites[i%cloudSprites.Length];
                cloud.InitCloud(windDir, cloudSpeedMul);
            }
        }
    }

    public enum WindDirection
    {
        Mixed, Random, Left, Right
    }
}
