/*
 * On awake, gives this object a mesh loaded from Resources and a copied mist material with a
 * random bluish tint and low alpha. It also gets a random rotation, size and position, and is
 * moved to the NotUsedInGame layer.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class Mist : MonoBehaviour {

	public Material[] mistMaterials;

	void Awake(){
		GetComponent<MeshFilter> ().sharedMesh = Resources.Load<Mesh>("SimpleMesh");
		// Instantiating the material gives this object its own copy, so setting its color leaves
		// the shared asset unchanged.
		Material newMat =  Instantiate(mistMaterials[RandRange.RandInt(0,mistMaterials.Length-1)]);
		// visibility scales only the RGB channels, darkening the tint toward black. Alpha stays
		// between 0.1 and 0.25.
		float visibility = RandRange.RandFloat (0f, 0.75f);
		newMat.color = new Color(
			RandRange.RandFloat(0f,0.2f)*visibility,
			RandRange.RandFloat(0.5f,0.8f)*visibility,
			RandRange.RandFloat(0.6f,1f)*visibility,
			RandRange.RandFloat(0.1f,0.25f)
		);
		GetComponent<Renderer>().material = newMat;

		gameObject.SetAngle (RandRange.RandFloat (0f, Mathf.PI * 2f));

		float spread = 0.75f;
		// With spread 0.75, scale lands between 1.5 and 3.
		float scale = RandRange.RandFloat (2f, 4f) * spread;
		gameObject.SetScale (scale);

		float x = RandRange.RandFloat (-1.75f, 1.75f)*spread;
		float y = RandRange.RandFloat (-1.75f, 1.75f)*spread;
		gameObject.SetLogicalPosition (x, y);

		gameObject.SetObjectLayer (ObjectLayer.NotUsedInGame);
	}

}
