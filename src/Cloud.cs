/*
 * Drifts a sprite cloud sideways at a random speed relative to a camera, and moves it to the
 * camera's opposite side at a new random height once it drifts past one unit plus half its width.
 * InitCloud must run before Update, which reads the renderer, camera and width it sets.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Cloud : MonoBehaviour {
	public float MinCloudY {
		get { return minCloudY; }
		// Both bounds are clamped to 0..1 so RandomYPos stays within one unit of the camera's y.
		set { minCloudY = Mathf.Clamp01(value); }
	}
	public float MaxCloudY {
		get { return maxCloudY; }
		set { maxCloudY = Mathf.Clamp01(value); }
	}
	public float Speed { get; set; }
	
	private SpriteRenderer _renderer;
	private Camera renderingCamera;
	
	private float minCloudY;
	private float maxCloudY = 1f;
	private float logWidth;
	
	public void InitCloud(CloudSystem.WindDirection windDirection, float speedMul) {
		_renderer = GetComponent<SpriteRenderer>();
		renderingCamera = gameObject.RenderingCameras(true)[0];
		
		float randScale = Random.Range(0.5f, 1f);
		transform.localScale = transform.localScale * randScale;
		// Read after scaling, so the wrap distance follows the cloud's new size.
		logWidth = (gameObject.GetLogicalWidth() * 0.5f);
		
		float randomAlpha = Random.Range(0.9f, 1f);
		Color c = _renderer.color;
		c.a *= randomAlpha;
		_renderer.color = c;
		
		// Smaller clouds get proportionally slower speeds.
		Speed = Random.Range(0.01f, 0.05f) * randScale;
		// Left forces negative speed, Right keeps it positive, and any other direction picks a
		// random sign.
		switch( windDirection ) {
			default:
				Speed *= RandRange.RandBool() ? -1 : 1;
				break;
			case (CloudSystem.WindDirection.Left):
				Speed *= -1;
				break;
			case (CloudSystem.WindDirection.Right):
				break;
		}
		Speed *= speedMul;
		
		gameObject.transform.eulerAngles = new Vector3(0, RandRange.RandBool() ? 180 : 0, 0);
		float cameraX = renderingCamera.transform.position.x;
		float cameraY = renderingCamera.transform.position.y;
		
		gameObject.SetLogicalPosition(cameraX + Random.Range((-1f - logWidth), (1f + logWidth)),
		                              cameraY + RandomYPos());
		gameObject.SetObjectLayer(ObjectLayer.Layer_Default);
	}
	
	private float RandomYPos() {
		// Gives an offset between 1-2*MaxCloudY and 1-2*MinCloudY; with Min 0.25 and Max 0.5 it
		// spans 0 to 0.5.
		return (1f - MinCloudY * 2f - Random.value * (MaxCloudY - MinCloudY) * 2f);
	}
	
	// Update is called once per frame
	void Update () {
		float baseX = renderingCamera.transform.position.x;
		float baseY = renderingCamera.transform.position.y;
		float endPos = 1f + logWidth;
		
		gameObject.SetLogicalPositionX(gameObject.GetLogicalPositionX() + Speed * Time.deltaTime);
		// With logWidth 0.5, endPos is 1.5, so a cloud left of cameraX-1.5 reappears at
		// cameraX+1.5.
		if( gameObject.GetLogicalPositionX() < baseX - endPos ) {
			gameObject.SetLogicalPositionX(baseX + 1f + logWidth);
			gameObject.SetLogicalPositionY(baseY + RandomYPos());
		}
		else if( gameObject.GetLogicalPositionX() > baseX + endPos ) {
			gameObject.SetLogicalPositionX(baseX - 1f - logWidth);
			gameObject.SetLogicalPositionY(baseY + RandomYPos());
		}
	}
}
