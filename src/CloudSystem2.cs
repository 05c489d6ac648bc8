/*
 * Spawns a set number of clouds under this object at start, giving each a sprite and the shared
 * height range, then initialising each with one wind direction chosen for the whole set.
 */
using UnityEngine;

public class CloudSystem2 : MonoBehaviour {

	public GameObject cloudPrefab;
	public Sprite[] cloudSprites;
	public CloudSystem.WindDirection windDirection;
	[Range(0,1f)]
	public float cloudLevelMin;
	[Range(0,1f)]
	public float cloudLevelMax = 1f;
	public int numberOfClouds = 7;
	public float cloudSpeedMul = 1f;
	public float cloudSize = 1f;

	void Start () {
		if( cloudPrefab != null && cloudSprites != null && cloudSprites.Length > 0 ){
			
			CloudSystem.WindDirection dir = windDirection;
			// A Random setting is resolved once here, so every cloud drifts the same way.
			if( dir == CloudSystem.WindDirection.Random ){
				dir = RandRange.RandBool() ? CloudSystem.WindDirection.Right : CloudSystem.WindDirection.Left;
			}
			for( int i = 0; i < numberOfClouds; i++){
				var go = Instantiate(cloudPrefab) as GameObject;
				go.transform.parent = transform;
				PerspectiveCameraCloud cloud = go.GetComponent<PerspectiveCameraCloud>();
				cloud.MinCloudY = cloudLevelMin;
				cloud.MaxCloudY = cloudLevelMax;
				// Sprites cycle in order, so with 3 sprites the fourth cloud reuses sprite 0.
				go.GetComponent<SpriteRenderer>().sprite = cloudSprites[i%cloudSprites.Length];
				cloud.InitCloud( dir, cloudSpeedMul, cloudSize );
			}
		}
	}
	
}
