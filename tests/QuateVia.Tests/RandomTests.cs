using System.Collections.Generic;
using System.Linq;
using QuateVia.Tools;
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

        [Fact]
        public void PermutationGeneratorGivesEveryOrderOnce()
        {
            var generator = new PermutationGenerator();
            List<List<string>> all = generator.Generate(new List<string> { "k", "a", "l", "a2" });

            Assert.Equal(24, all.Count);
            Assert.Equal(24, all.Select(p => string.Join(",", p)).Distinct().Count());
            Assert.All(all, p => Assert.Equal(new[] { "a", "a2", "k", "l" }, p.OrderBy(x => x)));
            // A second run through the same generator (and its pooled lists) gives the same.
            Assert.Equal(6, generator.Generate(new List<string> { "x", "y", "z" }).Count);
            Assert.Single(generator.Generate(new List<string> { "yksi" }));
        }

        [Fact]
        public void HashRandomReplaysItsSequenceForTheSameSeedAndProgress()
        {
            var random = new HashRandom(17, 3, 5);
            uint[] first = Enumerable.Range(0, 5).Select(_ => random.Next()).ToArray();

            random.Reset(3, 5);
            Assert.Equal(first, Enumerable.Range(0, 5).Select(_ => random.Next()).ToArray());
            var again = new HashRandom(17, 3, 5);
            Assert.Equal(first, first.Select(_ => again.Next()).ToArray());
            Assert.NotEqual(first[0], new HashRandom(17, 4, 5).Next());
            Assert.NotEqual(first[0], new HashRandom(18, 3, 5).Next());

            random.Reset();
            for (int i = 0; i < 200; i++)
            {
                int r = random.Range(2, 7);
                Assert.InRange(r, 2, 6);
                Assert.InRange(random.Value(), 0f, 1f);
            }
        }
    }
}
