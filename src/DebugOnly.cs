/*
 * Hides its GameObject outside debug builds, unless cheatToo is set and cheats are on.
 */
using UnityEngine;
using QuateVia;

public class DebugOnly : MonoBehaviour
{

	public bool cheatToo = false;

	public virtual void OnEnable()
	{
		if(!Game.IsDebugBuild)
		{
			if(!cheatToo || !Ekapeli.CheatsEnabled)
				gameObject.SetActive(false);
		}
	}
}
