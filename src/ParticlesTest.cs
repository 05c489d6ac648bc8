/*
 * Emits particles from the attached ItemParticles at this object's local position every half
 * second, for as long as the coroutine started in Start keeps running.
 */
using UnityEngine;
using System.Collections;

public class ParticlesTest : MonoBehaviour {
	ItemParticles itemParticles;
	
	// Use this for initialization
	void Start () {
		itemParticles = GetComponent<ItemParticles>();
		
		StartCoroutine(ShootParticles());
	}
	
	System.Collections.IEnumerator ShootParticles()
	{
		while(true)
		{
			itemParticles.EmitParticles(transform.localPosition, 0f);
			
			yield return new WaitForSeconds(.5f);
		}
	}
}
