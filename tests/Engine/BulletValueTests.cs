/*
 * Checks that BulletValue.Parse takes the value type from an optional prefix, matched without
 * regard to case and Absolute for a bare number, and that each type combines its argument with a
 * different field of a fixed test bullet.
 */
using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Ballistics;
using Xunit;

namespace IxteTia.Tests.Engine
{
    /// <summary>
    /// Arguments such as 1+2 are parsed as arithmetic, so the class joins the Expression collection
    /// and never runs in parallel with other parsing tests.
    /// </summary>
    [Collection("Expression")]
    public class BulletValueTests
    {
        class Bullet : IBullet
        {
            public Vector2 BulletPosition { get; set; }
            public Vector2 BulletPositionOld { get; set; }
            public Vector2 BulletPositionStored { get; set; } = new Vector2(0, 1);
            public float BulletDirection { get; set; } = 2;
            public float BulletDirectionOld { get; set; } = 2;
            public float BulletDirectionPrevious { get; set; } = 5;
            public float BulletDirectionStored { get; set; } = 7;
            public float BulletSpeed { get; set; }
            public float BulletSpeedOld { get; set; }
            public float BulletSpeedPrevious { get; set; }
            public float BulletSpeedStored { get; set; }
        }

        // direction 2, previous 5, stored 7, stored position straight below
        [Theory]
        [InlineData("Absolute,3", BulletValueType.Absolute, 3f)]
        [InlineData("3", BulletValueType.Absolute, 3f)]
        [InlineData("relative, 1+2", BulletValueType.Relative, 5f)]
        [InlineData("Multiple,3", BulletValueType.Multiple, 6f)]
        [InlineData("Modulus,3", BulletValueType.Modulus, 2f)]
        [InlineData("Sine,3", BulletValueType.Sine, 2.7278922f)]
        [InlineData("Sequence,3", BulletValueType.Sequence, 8f)]
        [InlineData("SequenceMultiple,3", BulletValueType.SequenceMultiple, 15f)]
        [InlineData("Recall,3", BulletValueType.Recall, 10f)]
        [InlineData("AimRecall,3", BulletValueType.AimRecall, MathF.PI / 2 + 3)]
        [InlineData("WTF,3", BulletValueType.WTF, 15f)]
        public void ParsedTypeDecidesTheDirection(string text, BulletValueType type, float expected)
        {
            // Expected values traced from the test bullet: Relative 2+3 = 5, Multiple 2×3 = 6,
            // Modulus 2 mod 3 = 2, Sequence previous 5+3 = 8, SequenceMultiple 5×3 = 15, Recall
            // stored 7+3 = 10, and AimRecall the pi/2 bearing from the origin to the stored point
            // below it, plus 3.
            BulletValue value = BulletValue.Parse(text);
            Assert.Equal(type, value.Type);
            Assert.Equal(expected, value.GetValue(new Bullet(), BulletProperty.Direction, 1f), 0.0001f);
        }

        [Fact]
        public void ParseRejectsAnUnknownTypePrefix()
        {
            // An unknown prefix must fail as an ArgumentException or a subclass, not be read as a
            // bare number.
            Assert.ThrowsAny<ArgumentException>(() => BulletValue.Parse("Sideways,3"));
        }
    }
}
