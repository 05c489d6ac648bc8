/*
 * Saveable base class that requires every pet to implement FollowAvatar.
 */
using QuateVia.adventuremap.serialization;

namespace QuateVia.pets
{
    public abstract class BasePetBehaviour : SaveableScript
    {
        public abstract void FollowAvatar();
    }
}
