/*
 * Checks MersenneTwister against the reference MT19937 outputs and for repeatability: two
 * generators with equal seeds must agree on Next, Next(bound) and NextDouble, and every draw stays
 * in range.
 */
using Cricket.Resources.Maths;
using Xunit;

namespace Cricket.Tests
{
    public class MersenneTwisterTests
    {
        [Fact]
        public void SeedGivesTheStandardSequenceAndDrawsStayInRange()
        {
            // MT19937 seeded with 5489 starts 3499211612, 581869302; Next() drops the low bit.
            MersenneTwister mt = new MersenneTwister(5489);
            // 3499211612 shifted right by one is 1749605806, and 581869302 gives 290934651.
            Assert.Equal(1749605806, mt.Next());
            Assert.Equal(290934651, mt.Next());

            MersenneTwister a = new MersenneTwister(42), b = new MersenneTwister(42);
            for (int i = 0; i < 2000; i++)
            {
                Assert.Equal(a.NextDouble(), b.NextDouble());
                int n = a.Next();
                Assert.Equal(n, b.Next());
                Assert.True(n >= 0);
                int k = a.Next(10);
                Assert.Equal(k, b.Next(10));
                Assert.InRange(k, 0, 9);
                double d = a.NextDouble();
                // The value is discarded only to keep b in step with a.
                b.NextDouble();
                Assert.True(d >= 0 && d < 1);
            }
        }
    }
}
