/*
 * Closed float interval with value equality, text conversion in bracket form and a content
 * pipeline reader. The text puts the culture's number group separator between the bounds, so under
 * the invariant culture a range is written and parsed as "[1.5,3]". A single float converts
 * implicitly to an interval with equal bounds.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace IxteTia.Escapement.Utility
{
    public struct Range : IEquatable<Range>, IFormattable
    {
        public float Minimum;
        public float Maximum;

        public float Size
        {
            // Absolute, so swapped bounds still give a positive size: [5,2] has size 3.
            get { return Math.Abs(Maximum - Minimum); }
        }

        public Range(float value)
        {
            Minimum = value;
            Maximum = value;
        }

        public Range(float min, float max)
        {
            Minimum = min;
            Maximum = max;
        }

        public bool Equals(Range other)
        {
            // float.Equals treats NaN as equal to NaN, unlike ==, so a range holding NaN still
            // compares equal to itself.
            return this.Minimum.Equals(other.Minimum) && this.Maximum.Equals(other.Maximum);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            return obj is Range && this.Equals((Range)obj);
        }

        public override int GetHashCode()
        {
            // Equal ranges hash equal; any range with equal bounds hashes to 0 because the XOR
            // cancels.
            return Minimum.GetHashCode() ^ Maximum.GetHashCode();
        }


        public static bool operator ==(Range x, Range y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(Range x, Range y)
        {
            return !x.Equals(y);
        }


        public static implicit operator Range(float value)
        {
            return new Range(value);
        }

        public static Range Parse(string value)
        {
            return Parse(value, CultureInfo.InvariantCulture);
        }

        public static Range Parse(string value, IFormatProvider format)
        {

            if (!value.StartsWith("[") || !value.EndsWith("]"))
            {
                throw new FormatException("Value is not in ISO 31-11 format for a closed interval.");
            }

            var numberFormat = NumberFormatInfo.GetInstance(format);
            var separator = numberFormat.NumberGroupSeparator.ToCharArray();
            // Trim strips every leading and trailing bracket; the rest must split into exactly two
            // pieces, or a FormatException follows.
            var split = value.Trim('[', ']').Split(separator);
            if (split.Length != 2)
            {
                throw new FormatException("Value is not in ISO 31-11 format for a closed interval.");
            }
            return new Range(
                float.Parse(split[0], NumberStyles.Float, numberFormat),
                float.Parse(split[1], NumberStyles.Float, numberFormat)
            );
        }

        public override string ToString()
        {
            return ToString("G", CultureInfo.InvariantCulture);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return ToString("G", formatProvider);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            var nfi = NumberFormatInfo.GetInstance(formatProvider);
            var min = Minimum.ToString(format, nfi);
            var max = Maximum.ToString(format, nfi);
            // The same separator that Parse splits on.
            var separator = nfi.NumberGroupSeparator;
            return string.Format(formatProvider, "[{0}{1}{2}]", min, separator, max);
        }

        public class RangeReader : ContentTypeReader<Range>
        {
            /// <summary>
            /// Reads the minimum and then the maximum as two singles, so the written data must use
            /// that order.
            /// </summary>
            protected override Range Read(ContentReader input, Range existingInstance)
            {
                return new Range
                {
                    Minimum = input.ReadSingle(),
                    Maximum = input.ReadSingle()
                };
            }
        }
    }
}
