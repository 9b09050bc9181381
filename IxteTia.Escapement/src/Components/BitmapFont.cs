/*
 * Holds a bitmap font as a table of glyphs plus the texture they are cut from, and loads it from
 * compiled content. The reader takes the texture asset name first, then the character set, then
 * loads the texture through the same ContentManager. Glyphs are looked up by character code
 * shifted by CharacterOffset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Components
{
    public struct BitmapCharacter
    {
        // Position on texture + width/height
        public short Id, X, Y, Width, Height;

        // Character x/y offsets and x advance
        public short XOffset, YOffset, XAdvance;

        /// <summary>
        /// Copies all eight fields into a new value; because every field is a short, the copy
        /// shares nothing with the source.
        /// </summary>
        public BitmapCharacter DeepCopy()
        {
            return new BitmapCharacter {
                Id     = this.Id,
                X      = this.X,
                Y      = this.Y,
                Width  = this.Width,
                Height = this.Height,

                XOffset   = this.XOffset,
                YOffset   = this.YOffset,
                XAdvance  = this.XAdvance,
            };
        }
    }

    public class BitmapCharacterSet
    {
        public short LineHeight, Base, RenderedSize;
        public short Width, Height;
        public short CharacterOffset;

        [ContentSerializer(CollectionItemName="Character")]
        public BitmapCharacter[] Characters;

        /// <summary>
        /// True when the code, after subtracting CharacterOffset, falls inside Characters; with an
        /// offset of 32, 'A' (65) maps to slot 33, and any code below 32 returns false.
        /// </summary>
        public bool ContainsCharacter(int index)
        {
            index -= this.CharacterOffset;
            return (index >= 0 && index < this.Characters.Length);
        }

        /// <summary>
        /// Does no range check, so callers test ContainsCharacter first, as Text.Measure does.
        /// </summary>
        public BitmapCharacter this[int index] 
        {
            get
            {
                return Characters[index - CharacterOffset];
            }
        }
    }

    public class BitmapFont
    {
        public string TextureAssetName;

		[ContentSerializerIgnore]
        public Texture2D Texture;
        public BitmapCharacterSet CharacterSet;

        public void Dispose()
        {
            TextureAssetName = null;
            Texture.Dispose();
            Texture = null;
        }

        public sealed class BitmapFontReader : ContentTypeReader<BitmapFont>
        {
            protected override BitmapFont Read(ContentReader input, BitmapFont existingInstance)
            {
                // Fills the instance passed in when there is one. The reads follow the serialized
                // order: the name string first, then the character set object.
                BitmapFont font = existingInstance ?? new BitmapFont();

                font.TextureAssetName = input.ReadString();
                font.CharacterSet     = input.ReadObject<BitmapCharacterSet>();

                // A null or empty name leaves Texture unset.
                if (!String.IsNullOrEmpty(font.TextureAssetName))
                {
                    font.Texture = input.ContentManager.Load<Texture2D>(font.TextureAssetName);
                }

                return font;
            }
        }
    }
}
