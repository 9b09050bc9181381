/*
 * Draws a string in a BitmapFont and keeps its measured size current. The text lives in one
 * reusable StringBuilder, and every SetText overload empties it, writes the new content and then
 * re-measures, so Size matches the text after each call. Position, rotation, scale, color and
 * alignment are stored on the instance, and Draw passes the instance to Batcher. Width and height
 * come from the glyph advances and line height of the font's character set.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Text;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Utility;
using System.Globalization;

namespace IxteTia.Escapement.Components
{
    public class Text : Component
    {
        /// <summary>
        /// Position of this Text instance.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Vector2 Position { get { return position; } set { position = value; } }
        Vector2 position = Vector2.Zero;

        /// <summary>
        /// X-Coordinate of this Text instance
        /// </summary>
        [ContentSerializerIgnore]
        public float X { get { return position.X; } set { position.X = value; } }

        /// <summary>
        /// Y-Coordinate of this Text instance
        /// </summary>
        [ContentSerializerIgnore]
        public float Y { get { return position.Y; } set { position.Y = value; } }

        /// <summary>
        /// Rotation, in radians. Defaults to 0.0f.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Rotation { get { return rotation; } set { rotation = value; } }

        float rotation;

        /// <summary>
		/// Scale.
		/// </summary>
		[ContentSerializer(Optional = true)]
		public Vector2 Scale { get { return scale; } set { scale = value; } }

        /// <summary>
		/// X scale of Text glyphs.
		/// </summary>
		[ContentSerializerIgnore]
        public float ScaleX { get { return scale.X; } set { scale.X = value; } }

        /// <summary>
		/// Y scale of Text glyphs.
		/// </summary>
		[ContentSerializerIgnore]
        public float ScaleY { get { return scale.Y; } set { scale.Y = value; } }


        /// <summary>
        /// Defaults to one on both axes, so glyphs keep their texture size until changed.
        /// </summary>
        Vector2 scale = Vector2.One;

        /// <summary>
		/// Color to tint the Text instance.
		/// </summary>
		[ContentSerializer(Optional = true)]
        public Color Color { get { return color; } set { color = value; } }
        Color color = Color.White;

        /// <summary>
		/// Blend state for the Text instance. Valid values:\n
		/// BlendState.AlphaBlend\n
		/// BlendState.Additive\n
		/// BlendState.NonPremultiplied - Used for objects with separate (non-premultiplied) alpha.\n
		/// BlendState.Opaque\n
		/// BlendState.AlphaBlend is the default BlendState.
		/// </summary>
		[ContentSerializerIgnore]
        public BlendState BlendState { get { return blendState; } set { blendState = value; } }

        BlendState blendState;
        /// <summary>
        /// Cached result of Measure, refreshed by the string constructor and by each SetText, but
        /// not by ClearText or by edits made directly through StringBuilder.
        /// </summary>
        Vector2 size;

        /// <summary>
		/// Horizontal alignment
		/// </summary>
		[ContentSerializer(Optional = true)]
        public HorizontalAlign HorizontalAlign { get { return horizontalAlign; } set { horizontalAlign = value; } }

        /// <summary>
		/// Vertical alignment
		/// </summary>
		[ContentSerializer(Optional = true)]
        public VerticalAlign VerticalAlign { get { return verticalAlign; } set { verticalAlign = value; } }

        /// <summary>
		/// String representation of Text StringBuilder.
		/// </summary>
		[ContentSerializerIgnore]
        public string DisplayText { get { return text.ToString(); } }

		/// <summary>
		/// StringBuilder used to render this Text.
		/// </summary>
		public StringBuilder StringBuilder { get { return text; } }

        /// <summary>
        /// Reused by every SetText call; its initial capacity comes from the constructor.
        /// </summary>
        StringBuilder text;
        [ContentSerializerIgnore]
        public BitmapFont Font { get { return font; } set { font = value; } }
        BitmapFont font;
        HorizontalAlign horizontalAlign;
        VerticalAlign verticalAlign;

		/// <summary>
		/// Measured size of the current text.
		/// </summary>
		[ContentSerializerIgnore]
		public Vector2 Size { get { return size; } }


        /// <summary>
        /// Chains to the capacity constructor with room for 20 characters, so Size starts at zero.
        /// </summary>
        public Text(BitmapFont font)
            : this(font,  20)
        {
        }

        public Text(BitmapFont font, string text)
            : base(false, true)
        {
            this.font = font;
            this.text = new StringBuilder(text);
            // Measure reads both font and text, so it has to run after they are assigned.
            this.size = Measure();
        }

        /// <summary>
        /// Does not call Measure, so Size stays Vector2.Zero until the first SetText.
        /// </summary>
        public Text(BitmapFont font, int capacity)
            : base(false, true)
        {
            this.font = font;
            this.text = new StringBuilder(capacity);
        }

        public override void Draw()
        {
            // Hands this instance to Batcher.Draw, which reads the properties set here.
            Batcher.Draw(this);
        }

        public void ClearText()
        {
            // Empties the buffer but keeps its capacity; Size is left at its last measured value.
            text.Length = 0;
        }
   
		public void SetText(string text)
		{
			// Truncating to zero keeps the allocated buffer for the append that follows.
			this.text.Length = 0;
            this.text.Append(text);
            this.size = this.Measure();
		}
		
		public void SetText(int value)
		{
			this.text.Length = 0;
			this.text.Concat(value);
            this.size = this.Measure();
		}

		public void SetText(int value, uint pad)
		{
			this.text.Length = 0;
			this.text.Concat(value, pad);
            this.size = this.Measure();
		}

		public void SetText(float value)
        {
            this.text.Length = 0;
            this.text.Concat(value);
            this.size = this.Measure();
		}

		public void SetText(float value, uint decimals)
        {
            this.text.Length = 0;
            this.text.Concat(value, decimals);
            this.size = this.Measure();
		}

        public void SetText(string format, long value)
        {
            this.text.Length = 0;
            // InvariantCulture makes the output the same on every system locale; for example,
            // "{0:N0}" with 1234567 gives 1,234,567.
            this.text.AppendFormat(CultureInfo.InvariantCulture, format, value);
            this.size = this.Measure();
        }

        /// <summary>
        /// Measures the size of the current text
        /// </summary>
        /// <returns></returns>
        protected Vector2 Measure()
        {
            Vector2 size = Vector2.Zero;
            int x = 0;
            // Height starts at one line, so empty text measures (0, LineHeight).
            size.Y = this.font.CharacterSet.LineHeight;

            BitmapCharacter ch = new BitmapCharacter();
            for (int i = 0; i < text.Length; i++)
            {
                // A newline starts a new line: the running width goes back to zero and the height
                // grows by one line height.
                if (text[i] == '\n')
                {
                    x = 0;
                    size.Y += this.font.CharacterSet.LineHeight;
                }
                else if (font.CharacterSet.ContainsCharacter(text[i]))
                {
                    // Characters missing from the set never reach here and add no width. Width is
                    // the sum of XAdvance values, ignoring XOffset and Width, and keeps the widest
                    // line. With LineHeight 20 and advances a=10, b=12, c=8, "ab\nc" measures (22,
                    // 40).
                    ch = font.CharacterSet[text[i]];

                    x += ch.XAdvance;
                    if (x > size.X)
                        size.X = x;
                }
            }

            return size;
        }

        /// <summary>
        /// Runs the same algorithm as Measure on any string and leaves the text and Size untouched,
        /// so a string can be sized before it is passed to SetText.
        /// </summary>
        public Vector2 MeasureString(string str)
        {
            Vector2 size = Vector2.Zero;
            int x = 0;
            size.Y = this.font.CharacterSet.LineHeight;

            BitmapCharacter ch = new BitmapCharacter();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n')
                {
                    x = 0;
                    size.Y += this.font.CharacterSet.LineHeight;
                }
                else if (font.CharacterSet.ContainsCharacter(str[i]))
                {
                    ch = font.CharacterSet[str[i]];

                    x += ch.XAdvance;
                    if (x > size.X)
                        size.X = x;
                }
            }

            return size;
        }
    }
}
