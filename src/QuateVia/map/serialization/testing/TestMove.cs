/*
 * Moves the object along x as sin(timer) at height 1, and saves only the timer.
 */
using System;
using UnityEngine;

namespace QuateVia.map.serialization.testing {
	[DisallowMultipleComponent]
	public class TestMove : IslandsSaveableScript {
		float timer;
		void Update() {
			timer += Time.deltaTime;
			transform.position = new Vector3(Mathf.Sin(timer), 1, 0);
		}

		public override byte[] SerializeBytes() {
			// Writes the timer as four bytes, so a loaded object carries on from the same point in
			// its swing.
			return BitConverter.GetBytes(timer);
		}

		public override void DeserializeBytes(byte[] bytes) {
			timer = BitConverter.ToSingle(bytes, 0);
		}
	}
}
