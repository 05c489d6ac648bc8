/*
 * Turns the object to a random yaw the first time it is enabled, and saves a flag recording that
 * the turn was done.
 */
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

public class RandomAngle : SaveableScript
{
    // Only rotated once, after that already saved
    private bool rotated;

    private void OnEnable()
    {
        if (!rotated)
        {
            // Only the Y angle changes; the int form of Random.Range gives whole degrees from 0 to
            // 359.
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, UnityEngine.Random.Range(0, 360), transform.localEulerAngles.z);
            rotated = true;
        }
    }

    public override byte[] SerializeBytes()
    {
        using (var ms = new MemoryStream())
        using (var bw = new BinaryWriter(ms))
        {
            // The version is written as an int32, so DeserializeBytes must read it with ReadInt32.
            bw.Write(0); // save state version
            bw.Write(rotated);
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
                rotated = br.ReadBoolean();
            }
            catch (System.Exception e)
            {
                // A read error is logged and leaves rotated at its previous value.
                Debug.LogException(e);
            }
    }
}
