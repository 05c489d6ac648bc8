/*
 * Byte-sized enum naming three path kinds: level, empty and invisible.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace QuateVia.adventuremap
{
	public enum MapPathType : byte
	{
		LevelPath, 
		EmptyPath, 
		InvisiblePath
	}
}
