using Xunit;

namespace QuateVia.Tests
{
    public class RandomTests
    {
        [Fact]
        public void MersenneTwisterGivesTheReferenceSequence()
        {
            // The first outputs of MT19937 for the reference seed 5489.
            var twister = new MersenneTwister(5489);
            Assert.Equal(3499211612L, twister.genrand_int32());
            Assert.Equal(581869302L, twister.genrand_int32());
            Assert.Equal(3890346734L, twister.genrand_int32());
        }
    }
}
