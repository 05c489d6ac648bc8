/*
 * Byte enum of map object states; DeletedInEditor takes 255, the top byte value.
 */
using ProtoBuf;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	public enum MapObjectType : byte
	{
		DeletedInEditor = 255,
		Deleted = 0,
		Identifiable = 1,
		Saveable = 2,
		Dynamic = 3
	}
}
