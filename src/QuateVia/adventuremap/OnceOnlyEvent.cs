/*
 * Invokes a UnityEvent at most once per saved state. The called flag is saved after a leading zero
 * integer, so a replay after loading does nothing.
 */
using QuateVia.adventuremap.serialization;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
    public class OnceOnlyEvent : SaveableScript
    {
        private bool called = false;
        public UnityEvent callEvent = new UnityEvent();

        public void Call()
        {
            if(called)
            {
                return;
            }
            called = true;
            callEvent.Invoke();
        }

        public override byte[] SerializeBytes()
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                // The layout is a four-byte zero followed by one byte for the flag: five bytes in
                // total.
                bw.Write(0);
                bw.Write(called);
                return ms.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            using (var br = new BinaryReader(ms))
            {
                // On a read failure the exception is logged, and called keeps its previous value.
                try
                {
                    br.ReadInt32();
                    called = br.ReadBoolean();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
