using System;
using UnityEngine;

namespace QuateVia.ingame
{
	/// <summary>
	/// This should be added as a component on to the same gameobject where a BaseTrialGame (or derivative) is attached.
	/// </summary>
	public abstract class BaseBehaviour : MonoBehaviour
	{
		/// <summary>
		/// BaseTrialGame component holding this script.
		/// </summary>
		protected BaseTrialGame baseModule;

		protected virtual void Awake()
		{
			// Awake fails fast so every derived behaviour can use baseModule without null checks;
			// derived classes overriding Awake must call base.Awake().
			baseModule = GetComponent<BaseTrialGame>();
			if (baseModule == null)
			{
				throw new Exception("Behaviour script must be attached to a GameObject with a BaseTrialGame based GameModule");
			}
		}
	}
}
