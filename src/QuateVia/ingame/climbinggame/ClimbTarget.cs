/*
 * Holds a single settable Transform reference, AttachedRock, and no behaviour.
 */
using UnityEngine;

namespace QuateVia.ingame.climbinggame
{
    public class ClimbTarget : MonoBehaviour
    {
        public Transform AttachedRock { get; set; }
    }
}
