/*
 * Abstract base for the behaviour attached to a map node. It names the node type, fires onActivate
 * when activated, and leaves saving and loading to each subclass.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
	public abstract class MapNodeState : SaveableScript
	{
		public UnityEvent onActivate = new UnityEvent();
		public abstract NodeType Type { get; }
		public abstract override byte[] SerializeBytes();
		public abstract override void DeserializeBytes(byte[] bytes);

		public virtual void OnActivate()
		{
		    if (onActivate != null)
		    {
		        onActivate.Invoke();
		    }
		}

		public virtual bool PostponeLevelCreation() { return false; }
	}
}
