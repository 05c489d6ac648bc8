/*
 * Tints the first material of this object's renderer with a color drawn at random from a fixed
 * seven-color palette when the object awakes.
 */
using UnityEngine;

public class CarColor : MonoBehaviour {

	private static readonly Color[] colors = new Color[] {
		Color.red,
		Color.green,
		Color.blue,
		Color.cyan,
		Color.gray,
		Color.magenta,
		Color.yellow
	};

	void Awake(){
		Color color = colors [RandRange.RandInt (0, colors.Length)];
		GetComponent<Renderer> ().materials[0].color = color;
	}
}
