/*
 * Runs a callback when its key goes down while every listed modifier key is held. Update must be
 * called each frame to poll input.
 */
using UnityEngine;

namespace QuateVia.debug
{
    public class BaseDebugCommand
    {
        public KeyCode[] modifiers = null;
        public KeyCode key;
        public DefaultDelegate method;

        public BaseDebugCommand(DefaultDelegate method, KeyCode key, params KeyCode[] modifiers)
        {
            this.method = method;
            this.key = key;
            this.modifiers = modifiers;
        }

        public void Update()
        {
            if (modifiers != null)
            {
                foreach (KeyCode kc in modifiers)
                {
                    // Right Control also counts for a Left Control modifier; any other modifier
                    // that isn't held ends the check.
                    if (!Input.GetKey(kc))
                        if (kc != KeyCode.LeftControl || !Input.GetKey(KeyCode.RightControl))
                            return;
                }
            }

            if (Input.GetKeyDown(key))
                method();
        }
    }
}
