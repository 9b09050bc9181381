/*
 * Checks that Range.Parse accepts only a bracketed pair of numbers, that ToString round-trips
 * through it, and that a Range built from a bare float is a single-point interval.
 */
using System;
using IxteTia.Escapement.Utility;
using Xunit;
using Range = IxteTia.Escapement.Utility.Range;

namespace IxteTia.Tests.Engine
{
    public class RangeTests
    {
        [Theory]
        [InlineData("[1,2]", 1f, 2f)]
        [InlineData("[-0.5, 3.25]", -0.5f, 3.25f)]
        [InlineData("[4,4]", 4f, 4f)]
        public void ParsesClosedInterval(string text, float min, float max)
        {
            Range range = Range.Parse(text);
            Assert.Equal(new Range(min, max), range);
            // ToString must produce text that Parse accepts and turns back into an equal Range.
            Assert.Equal(range, Range.Parse(range.ToString()));
        }

        [Theory]
        [InlineData("1,2")]
        [InlineData("[1,2")]
        [InlineData("[1]")]
        [InlineData("[1,2,3]")]
        public void RejectsOtherForms(string text)
        {
            Assert.Throws<FormatException>(() => Range.Parse(text));
        }

        // Emitters write `Speed = new Range(2, 3)` or a bare number, and draw each particle's value from it.
        [Fact]
        public void DrawsStayInsideTheRange()
        {
            // single comes from the implicit conversion from float.
            Range range = new Range(2f, 3f), single = 0.6f;
            Assert.Equal(new Range(0.6f, 0.6f), single);
            for (int i = 0; i < 100; i++)
                Assert.InRange(RandomUtil.NextFloat(range), 2f, 3f);
        }
    }
}
