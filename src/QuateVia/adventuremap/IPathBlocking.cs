namespace QuateVia.adventuremap{
    /// <summary>
    /// An adventure map node or similar game object which blocks the player path on the map.
    /// </summary>
    public interface IPathBlockingObject{
        /// <summary>
        /// Removes this object's block on the player path.
        /// </summary>
        void UnblockPath();

        /// <summary>
        /// Determines whether the game object in question blocks path until activated or if it blocks path at all times.
        /// </summary>
        bool BlocksPathUntilActivated();
    }

    /// <summary>
    /// Helper class for getting the type of nodes (allows separation of logic outside of adventure map code)
    /// </summary>
    public interface IRandomNodeSpawnable{
        /// <summary>
        /// Hooks for nodes placed by random spawning.
        /// </summary>
        bool IsVisibleAfterSpawning();

        void OnSpawnedNodeReveal();
    }
}
