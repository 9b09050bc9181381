/*
 * Appends integers and floats to a StringBuilder digit by digit, without creating intermediate
 * strings. Every overload ends in the uint core, which reserves space with pad characters and then
 * overwrites them from the right. The int overload adds a sign and passes the magnitude, and the
 * float overload writes the integer part through the int path, followed by fraction digits. The
 * shorter overloads default to base 10, pad character '0' and five decimal places.
 */
using System;
using System.Text;

namespace IxteTia.Escapement.Utility
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder Concat (this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char, uint base_val)
        {
            // Digit count; the do-while counts at least one, so 0 prints as "0".
            uint wk_uint_val = 0;
            uint temp_val = uint_val;

            do {
                temp_val /= base_val;
                ++wk_uint_val;
            } while (temp_val > 0);

            // Writes max(pad, digits) pad characters; e.g. 42 with pad 5 appends "00000", which
            // the loop below turns into "00042". A number longer than the pad is never cut short.
            string_builder.Append (pad_char, (int)Math.Max (pad_amount, wk_uint_val));

            int offset = string_builder.Length;
            while (wk_uint_val > 0) {
                --offset;
                // Fills from the rightmost slot leftward, least significant digit first; the digit
                // table holds symbols for bases up to 16.
                string_builder [offset] = ms_digits [uint_val % base_val];

                uint_val /= base_val;
                --wk_uint_val;
            }

            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, uint uint_val)
        {
            Concat (string_builder, uint_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, uint uint_val, uint pad_amount)
        {
            Concat (string_builder, uint_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char)
        {
            Concat (string_builder, uint_val, pad_amount, pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char, uint base_val)
        {
            // The sign goes before the padding, so -42 with pad 5 gives "-00042".
            if (int_val < 0) {
                string_builder.Append ('-');

                // when int_val == MinValue, ~MinValue + 1 == -MinValue
                uint cast_int_val = (uint)(~int_val + 1);
                // For int.MinValue the negation wraps back to MinValue, and the uint cast yields
                // 2147483648.
                Concat (string_builder, cast_int_val, pad_amount, pad_char, base_val);

            } else {
                Concat (string_builder, (uint)int_val, pad_amount, pad_char, base_val);
            }

            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, int int_val)
        {
            Concat (string_builder, int_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, int int_val, uint pad_amount)
        {
            Concat (string_builder, int_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char)
        {
            Concat (string_builder, int_val, pad_amount, pad_char, 10);
            return string_builder;
        }
        
        public static StringBuilder Concat (this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount, char pad_char)
        {
            // With no decimals it rounds half away from zero, e.g. 2.5 gives 3 and -2.5 gives -3.
            if (decimal_places == 0) {
                int int_val;

                if (float_val >= 0) {
                    int_val = (int)(float_val + 0.5f);

                } else {
                    int_val = (int)(float_val - 0.5f);
                }

                Concat (string_builder, int_val, pad_amount, pad_char, 10);

            } else {
                // The cast truncates toward zero, so -0.25 yields 0 and loses its sign; the check
                // below writes the minus sign itself.
                int int_val = (int)float_val;
                if (int_val == 0 && float_val < 0) {
                    string_builder.Append ('-');
                }
                // Padding applies only to the integer part.
                Concat (string_builder, int_val, pad_amount, pad_char, 10);

                string_builder.Append ('.');

                // Fraction of the absolute value, e.g. -1.75 gives 0.75.
                float float_remainder = Math.Abs (float_val - int_val);

                // Each pass moves one digit left of the point and appends it, truncating rather
                // than rounding: 1.25 with one place prints "1.2".
                do {
                    float_remainder *= 10;
                    Concat (string_builder, (uint)float_remainder % 10);

                    --decimal_places;
                } while (decimal_places > 0);
            }
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, float float_val)
        {
            Concat (string_builder, float_val, ms_default_decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, float float_val, uint decimal_places )
        {
            Concat (string_builder, float_val, decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        public static StringBuilder Concat (this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount)
        {
            Concat (string_builder, float_val, decimal_places, pad_amount, ms_default_pad_char);
            return string_builder;
        }


        private static readonly char [] ms_digits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        private static readonly uint ms_default_decimal_places = 5;
        private static readonly char ms_default_pad_char = '0';
    }
}
