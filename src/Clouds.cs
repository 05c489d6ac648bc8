/*
 * Spawns randomly chosen cloud prefabs spread across the logical width, moves them sideways each
 * frame, and wraps any cloud that fully leaves view to the opposite side with a new height and
 * speed. Start picks one direction for all clouds and fills the clouds and speeds arrays, which
 * Update reads by the same index.
 */
using UnityEngine;

public class Clouds : MonoBehaviour {

    public GameObject[] cloudPrefabs;

    private GameObject[] clouds;
    private float[] speeds;

    public float minY, maxY;
    private float cloudDir;

	public float cloudSizeX = 1;
	public int numClouds = 3;

	// Use this for initialization
	void Start () {
        cloudDir = RandRange.RandBool() ? 1 : -1;
		clouds = new GameObject[numClouds];
		speeds = new float[numClouds];
		float cloudX = 0;
		float cloudXInc = 0;
		if(numClouds > 1){
			float startPct = .2f;
			// Spreads clouds evenly from -0.8 to 0.8. With 3 clouds the step is 1.6/2 = 0.8,
			// giving -0.8, 0 and 0.8. A single cloud stays at 0.
			cloudXInc = (2f-startPct*2f)/(numClouds-1);
			cloudX = -1f+startPct;
		}
		for(int i=0; i<numClouds; i++){
			GameObject go = Instantiate(cloudPrefabs[RandRange.RandInt(0,cloudPrefabs.Length)]);
			Vector3 scale = go.transform.localScale;
			scale *= cloudSizeX / scale.x;
			if( RandRange.RandBool() )
				scale.x = -scale.x;
			go.transform.localScale = scale;
			clouds[i] = go;
			go.transform.parent = transform;
			go.layer = this.gameObject.layer;
			go.SetLogicalPosition(cloudX+RandRange.RandFloat(-.1f,.1f), RandRange.RandFloat(minY, maxY));
			cloudX+=cloudXInc;
			go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, transform.position.z);
			speeds[i] = GetSpeed();
		}
	}

	float GetSpeed(){
		return RandRange.RandFloat(0.004f, 0.012f) * cloudDir;
	}
	
    // Update is called once per frame
    void Update () {
		for(int i=0; i<clouds.Length; i++)
		{
			GameObject go = clouds[i];
			go.transform.Translate(new Vector3(speeds[i] * Time.deltaTime, 0, 0));
			// The edge used is cloudDir itself, +1 or -1. A cloud counts as gone once its trailing
			// edge, half its width behind the centre, has passed that edge.
			bool offScreen = cloudDir > 0f ? 
						(go.GetLogicalPositionX() - go.GetLogicalWidth()*.5f) > cloudDir :
						(go.GetLogicalPositionX() + go.GetLogicalWidth()*.5f) < cloudDir;
			if( offScreen )
			{
				go.SetLogicalPosition(-(1f+go.GetLogicalWidth())*cloudDir, RandRange.RandFloat(minY, maxY));
				go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, 10);
				speeds[i] = GetSpeed();
			}
		}
    }
}
