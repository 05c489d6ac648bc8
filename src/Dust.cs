/*
 * On start, gives this dust sprite a random image, gray level, transparency, rotation, size and
 * position, then moves it to the NotUsedInGame layer.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Dust : MonoBehaviour {

	public Sprite[] dustSprites;
	SpriteRenderer _renderer;

	void Start(){
		_renderer = GetComponent<SpriteRenderer> ();
		Sprite dustSprite = dustSprites [RandRange.RandInt (0, dustSprites.Length)];
		_renderer.sprite = dustSprite;

		// visibility caps gray and alpha at 0.75 and scales size and offset. Scale thus lands
		// between 0.375 and 2.25, and each offset within plus or minus about 1.31.
		float visibility = 0.75f;

		float gray = RandRange.RandFloat (0f, visibility);
		float alpha = RandRange.RandFloat (0.4f, visibility);
		_renderer.color = new Color (gray, gray, gray, alpha);

		gameObject.SetAngle (RandRange.RandFloat (0f, Mathf.PI * 2f));

		float scale = RandRange.RandFloat (0.5f, 3f) * visibility;
		gameObject.SetScale (scale);

		float x = RandRange.RandFloat (-1.75f, 1.75f) * visibility;
		float y = RandRange.RandFloat (-1.75f, 1.75f) * visibility;
		gameObject.SetLogicalPosition (x, y);

		gameObject.SetObjectLayer (ObjectLayer.NotUsedInGame);
	}

}
