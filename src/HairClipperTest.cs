/*
 * Passes both assigned transforms once to a new HairClipper's ClipMesh at start.
 */
using UnityEngine;
using QuateVia.avatar;

public class HairClipperTest : MonoBehaviour {

	public Transform clipMesh;
	public Transform targetMesh;

	void Start () {
		HairClipper clipper = new HairClipper();
		clipper.ClipMesh(clipMesh, targetMesh);
	}
	
}
