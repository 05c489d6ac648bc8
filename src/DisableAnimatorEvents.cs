/*
 * On awake, switches off animation events on the Animator that RequireComponent guarantees sits on
 * the same object.
 */
using System.Runtime.CompilerServices;
using QuateVia;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class DisableAnimatorEvents : MonoBehaviour
{
	private void Awake()
	{
		Animator component = base.GetComponent<Animator>();
		if (component != null)
		{
			component.fireEvents = false;
		}
	}
}
