/*
 * Spawns birdCount prefab copies as children at random points in birdArea and turns each
 * odd-indexed one around. Each physics step pulls every bird toward every other bird and toward a
 * target that drifts across the area along two sine waves. Birds move in array order, so later
 * birds see the new positions of earlier ones.
 */
using UnityEngine;

public class Birds : MonoBehaviour {

  public GameObject birdPrefab;
  public int birdCount = 3;
  public Rect birdArea = new Rect(-1, -1, 1, -0.7f);
  Bird[] birds;

	public void Start () {
    birds = new Bird[birdCount];
    for(int i = 0; i < birdCount; i++) {
      GameObject bird = Instantiate(birdPrefab) as GameObject;
      gameObject.AddChild(bird);
      bird.transform.localPosition = new Vector3(RandRange.RandFloat(birdArea.xMin, birdArea.xMax), RandRange.RandFloat(birdArea.yMax, birdArea.yMin), 0);
      bird.layer = gameObject.layer;
      birds[i] = bird.GetComponent<Bird>();
      if((i & 1) == 1) {
        bird.transform.eulerAngles = new Vector3(0, 180, 0);
      }
    }
	}

  void FixedUpdate() {
    UpdateBirds(Time.fixedDeltaTime);
  }

  void UpdateBirds(float deltaTime) {

    Vector2 targetPoint = birdArea.center + new Vector2(
      0.5f * birdArea.width * Mathf.Sin(Time.time * 0.15f),
      0.5f * birdArea.height * Mathf.Sin(Time.time * 0.1f + 10));

    for(int i = 0; i < birds.Length; i++) {
      Bird bird = birds[i];
      
      float accX = 0;
      float accY = 0;
      for(int j = 0; j < birds.Length; j++) {
        float difX;
        float difY;
        if(i == j) {
          // Use a target point for the first(this) bird
          difX = bird.GetPositionX() - targetPoint.x;
          difY = bird.GetPositionY() - targetPoint.y;
        }
        else {
          difX = bird.GetPositionX() - birds[j].GetPositionX();
          difY = bird.GetPositionY() - birds[j].GetPositionY();
        }
        float distSq = difX * difX + difY * difY;
        // The pull is 0.01/dist toward the other point. At 2 units along x, distSq is 4, so accX
        // drops by 0.01/4*2 = 0.005.
        accX -= 0.01f / distSq * difX;
        accY -= 0.01f / distSq * difY;
      }
      bird.SetAcceleration(accX, accY);
      bird.Move(deltaTime);
    }

  }

}
