/*
 * Runs every distinct Ease value through Easing.Transform to check its end points over a duration,
 * then one sampled value per curve.
 */
using System;
using System.Linq;
using IxteTia.Escapement.Utility;
using Xunit;

namespace IxteTia.Tests.Engine
{
    public class EasingTests
    {
        /// <summary>
        /// Distinct drops enum members that share a value, so each curve appears once as a test
        /// case.
        /// </summary>
        public static TheoryData<Ease> Eases = new TheoryData<Ease>(Enum.GetValues<Ease>().Distinct());

        [Theory]
        [MemberData(nameof(Eases))]
        public void EveryEaseRunsFromZeroToOne(Ease ease)
        {
            // With a duration of 2, time 0 must give 0 and time 2 must give 1 for every curve,
            // None included, even though None still gives 0 at the midpoint.
            Assert.Equal(0f, Easing.Transform(ease, 0f, 2f), 0.0001f);
            Assert.Equal(1f, Easing.Transform(ease, 2f, 2f), 0.0001f);
        }

        [Theory]
        [InlineData(Ease.None, 0.5f, 0f)]
        [InlineData(Ease.Linear, 0.5f, 0.5f)]
        [InlineData(Ease.ExponentialIn, 0.5f, 0.03125f)]
        [InlineData(Ease.QuadraticIn, 0.5f, 0.25f)]
        [InlineData(Ease.CubicInOut, 0.25f, 0.0625f)]
        [InlineData(Ease.QuarticIn, 0.5f, 0.0625f)]
        [InlineData(Ease.QuinticOut, 0.5f, 0.96875f)]
        [InlineData(Ease.SineIn, 0.5f, 0.29289323f)]
        [InlineData(Ease.BounceOut, 0.5f, 0.765625f)]
        [InlineData(Ease.BackIn, 0.5f, -0.08769750f)]
        [InlineData(Ease.ElasticIn, 0.5f, 0.1339746f)] // circular formula
        [InlineData(Ease.If, 0.5f, 0.8660254f)]
        [InlineData(Ease.Il, 0.25f, 0.5f)]
        [InlineData(Ease.Lf, 0.5f, 0.75f)]
        [InlineData(Ease.Qf, 0.5f, 0.9375f)]
        [InlineData(Ease.SlowStayFast, 0.5f, 0.125f)]
        [InlineData(Ease.ZeroToOne, 0.25f, 0.15625f)]
        [InlineData(Ease.ElasticOut20, 0.5f, 1.03125f)]
        public void Midpoint(Ease ease, float time, float expected)
        {
            // Sample traces: QuadraticIn 0.5² = 0.25, QuinticOut 1 - 0.5⁵ = 0.96875, ExponentialIn
            // 2⁻⁵ = 0.03125, and ElasticIn 1 - √0.75 = 0.1339746.
            Assert.Equal(expected, Easing.Transform(ease, time), 0.0001f);
        }
    }
}
