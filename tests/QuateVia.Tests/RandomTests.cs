/*
 * Checks the game's random tools. MersenneTwister must give the reference MT19937 outputs.
 * PermutationGenerator must list every order of its items exactly once and still work when reused.
 * HashRandom must give the same values for the same seed and progress values, start over on Reset,
 * and keep Range and Value within their bounds.
 */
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
            // The expected values are long literals because they exceed int.MaxValue.
            Assert.Equal(3499211612L, twister.genrand_int32());
            Assert.Equal(581869302L, twister.genrand_int32());
            Assert.Equal(3890346734L, twister.genrand_int32());
        }

        [Fact]
        public void PermutationGeneratorGivesEveryOrderOnce()
        {
            var generator = new PermutationGenerator();
            List<List<string>> all = generator.Generate(new List<string> { "k", "a", "l", "a2" });

            // Four items give 4! = 24 orders. The distinct count of the joined strings shows none
            // repeats, and sorting each one shows it holds the same four items.
            Assert.Equal(24, all.Count);
            Assert.Equal(24, all.Select(p => string.Join(",", p)).Distinct().Count());
            Assert.All(all, p => Assert.Equal(new[] { "a", "a2", "k", "l" }, p.OrderBy(x => x)));
            // A second run through the same generator (and its pooled lists) gives the same.
            Assert.Equal(6, generator.Generate(new List<string> { "x", "y", "z" }).Count);
            // A single item has exactly one order.
            Assert.Single(generator.Generate(new List<string> { "yksi" }));
        }

        [Fact]
        public void HashRandomReplaysTheSameSequenceForTheSameInputs()
        {
            // HashRandom hashes (call index, progress 1, progress 2) with xxHash under the seed.
            var a = new HashRandom(1234, 5, 6);
            var b = new HashRandom(1234, 5, 6);
            var first = new uint[8];
            for (int i = 0; i < first.Length; i++)
            {
                first[i] = a.Next();
                Assert.Equal(first[i], b.Next());
            }
            // More than one distinct value among the eight rules out a constant output.
            Assert.True(new System.Collections.Generic.HashSet<uint>(first).Count > 1);

            // Reset with the same progress values starts the call index over, so the first value
            // comes again.
            a.Reset(5, 6);
            Assert.Equal(first[0], a.Next());

            var otherSeed = new HashRandom(4321, 5, 6);
            var otherProgress = new HashRandom(1234, 5, 7);
            // Changing only the seed, or only one progress value, changes the first value.
            Assert.NotEqual(first[0], otherSeed.Next());
            Assert.NotEqual(first[0], otherProgress.Next());

            for (int i = 0; i < 200; i++)
            {
                // Range excludes its upper bound: Range(3, 9) gives 3 to 8.
                int r = a.Range(3, 9);
                Assert.InRange(r, 3, 8);
                float v = a.Value();
                Assert.InRange(v, 0f, 1f);
            }
        }
    }
}
