/*
 * On start, finds the debug commands under the persistent game object and toggles the FPS meter
 * once.
 */
using QuateVia;
using QuateVia.debug;
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    void Start()
    {
        var d = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands>();
        if (d != null)
        {
            d.ToggleFPSMeter();
        }
    }
}
