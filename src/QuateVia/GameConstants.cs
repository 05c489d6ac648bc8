/*
 * Holds the game identifier as a compile-time constant, here GameTwo.
 */
using UnityEngine;

namespace QuateVia
{
	public class GameConstants  
	{
		public const GameID GAME_ID = GameID.GameTwo;
	}
}
