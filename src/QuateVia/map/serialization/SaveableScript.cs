/*
 * Base for scripts that save their state as bytes and load it back.
 */
using UnityEngine;

namespace QuateVia.map.serialization {
	public abstract class SaveableScript : MonoBehaviour {
		abstract public byte[] SerializeBytes();
		abstract public void DeserializeBytes(byte[] bytes);
	}
}
