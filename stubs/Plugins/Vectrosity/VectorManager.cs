// Stand-in for the Vectrosity plug-in: not its code.

namespace Vectrosity
{
    public static class VectorManager
    {
        /// <summary>Whether lines follow their objects in 3D; held only.</summary>
        public static bool useDraw3D;
    }
}
