/*
 * Drives one animator bool, named by animName, from a wake flag that WakeUp sets and that is saved
 * and restored with the object.
 */
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

public class StartAnimQuest : SaveableScript
{
    bool wake;
    public string animName;

    void Start()
    {
        UpdateAnim();
    }

    public void WakeUp()
    {
        wake = true;
        UpdateAnim();
    }

    private void UpdateAnim()
    {
        // Uses the first Animator found on this object or its children; if there is none, nothing
        // happens.
        Animator anim = GetComponentInChildren<Animator>();
        if (anim != null)
            anim.SetBool(animName, wake);
    }

    public override byte[] SerializeBytes()
    {
        using (var ms = new MemoryStream())
        using (var bw = new BinaryWriter(ms))
        {
            // The version comes first as an int32 and is read back with ReadInt32.
            bw.Write(0); // save state version
            bw.Write(wake);
            return ms.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (var ms = new MemoryStream(bytes))
        using (var br = new BinaryReader(ms))
            try
            {
                br.ReadInt32(); // save state version
                wake = br.ReadBoolean();
                // Reapplies the bool right after loading, so a saved wake state shows without a
                // call to WakeUp.
                UpdateAnim();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
    }
}
