/*
 * Empty component marked to run in edit mode, with no behaviour.
 */
using UnityEngine;

namespace QuateVia.adventuremap {
	[ExecuteInEditMode]
	public class PropGenerator : MonoBehaviour {
	}
}
