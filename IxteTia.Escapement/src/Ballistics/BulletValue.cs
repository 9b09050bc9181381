/*
 * Computes a bullet's direction or speed from a rule type plus an Expression, and reads that rule
 * from text of the form "Type,expression". GetValue blends the bullet's old and current value of
 * the chosen property by mu, collects the previous and stored values, and blends position the same
 * way. The Type then decides how those inputs combine with the expression's result. The nested
 * reader lets the content pipeline load a BulletValue from a single string through Parse.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Globalization;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics
{
    public class BulletValue
    {
        #region Properties.

        public BulletValueType Type
        {
            get;
            set;
        }

        public Expression Value
        {
            get;
            set;
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Value stays null and Type at its default, so Value must be assigned before GetValue or
        /// ToString is called.
        /// </summary>
        public BulletValue()
        {

        }

        public BulletValue(BulletValueType type, float value)
        {
            this.Type = type;
            this.Value = new Expression(value);
        }

        public BulletValue(BulletValueType type, Expression expression)
        {
            this.Type = type;
            this.Value = new Expression(expression);
        }

        #endregion

        // A bare number or expression (no "Type," prefix) is an absolute value.
        public static implicit operator BulletValue(float value)
        {
            return new BulletValue(BulletValueType.Absolute, value);
        }

        public static implicit operator BulletValue(string expression)
        {
            return new BulletValue(BulletValueType.Absolute, expression);
        }

        #region Methods.

        /// <summary>
        /// mu weights the current value against the old one: 1 gives the current value, 0 the old
        /// one. Example: direction 1.0, old direction 0.5 and mu 0.5 give 0.75; with Type Relative
        /// and an expression result of 0.1, the result is 0.85.
        /// </summary>
        public float GetValue(IBullet bullet, BulletProperty property, float mu)
        {
            float value;
            float prevValue;
            float storedValue;

            switch (property)
            {
                case BulletProperty.Direction:
                    value = (bullet.BulletDirection * mu) + (bullet.BulletDirectionOld * (1 - mu));
                    prevValue = bullet.BulletDirectionPrevious;
                    storedValue = bullet.BulletDirectionStored;
                    break;

                case BulletProperty.Speed:
                    value = (bullet.BulletSpeed * mu) + (bullet.BulletSpeedOld * (1 - mu));
                    prevValue = bullet.BulletSpeedPrevious;
                    storedValue = bullet.BulletSpeedStored;
                    break;

                default:
                    // Only Direction and Speed are handled; any other property throws before Type
                    // is looked at.
                    throw new ArgumentException("Invalid bullet property type.");
            }

            Vector2 position = Vector2.Lerp(bullet.BulletPositionOld, bullet.BulletPosition, mu);

            switch (this.Type)
            {
                case BulletValueType.Absolute:
                    // Absolute ignores the bullet's state and returns the expression alone.
                    return this.Value.Result();

                case BulletValueType.Aim:
                    Vector2 aim = BulletManager.TargetPosition(bullet);
                    // Angle in radians from the blended position to the target, plus the
                    // expression as an offset; a target at (0, 10) seen from (0, 0) gives π/2
                    // before the offset is added.
                    return (float)Math.Atan2(aim.Y - position.Y, aim.X - position.X) + this.Value.Result();

                case BulletValueType.AimRecall:
                    return (float)Math.Atan2(bullet.BulletPositionStored.Y - position.Y, bullet.BulletPositionStored.X - position.X) + this.Value.Result();

                case BulletValueType.Recall:
                    return storedValue + this.Value.Result();

                case BulletValueType.Relative:
                    return value + this.Value.Result();

                case BulletValueType.Multiple:
                    return value * this.Value.Result();

                case BulletValueType.Modulus:
                    // The C# % operator keeps the sign of the left operand, so a value of -7 with
                    // an expression result of 3 gives -1.
                    return value % this.Value.Result();

                case BulletValueType.Sine:
                    return (float)Math.Sin(value) * this.Value.Result();

                case BulletValueType.Sequence:
                    return prevValue + this.Value.Result();

                case BulletValueType.SequenceMultiple:
                    return prevValue * this.Value.Result();

                case BulletValueType.WTF:
                    return storedValue + prevValue + this.Value.Result();
            }

            return 0.0f;
        }

        public BulletValue Clone()
        {
            return new BulletValue(this.Type, this.Value);
        }

        public override string ToString()
        {
            return this.Type + "," + this.Value.Infix;
        }

        public static BulletValue Parse(string value)
        {
            return BulletValue.Parse(value, CultureInfo.InvariantCulture);
        }

        public static BulletValue Parse(string value, IFormatProvider format)
        {
            // Splits at the first comma only, so the expression may itself contain commas.
            // "Aim,0.5" gives Type Aim with expression "0.5", and "0.5" alone becomes Absolute.
            int i = value.IndexOf(',');
            if (i < 0)
                return new BulletValue(BulletValueType.Absolute, value);
            string typeString = value.Substring(0, i);
            // The match ignores case; an unknown name makes Enum.Parse throw ArgumentException.
            BulletValueType type = (BulletValueType)Enum.Parse(typeof(BulletValueType), typeString, true);
            string expressionString = value.Substring(i + 1, value.Length - i - 1);
            return new BulletValue(type, expressionString);
        }

        #endregion

        public sealed class BulletValueReader : ContentTypeReader<BulletValue>
        {
            protected override BulletValue Read(ContentReader input, BulletValue existingInstance)
            {
                return BulletValue.Parse(input.ReadString());
            }
        }
    }
}
