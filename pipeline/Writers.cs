// The content-pipeline half of the engine's ContentTypeReaders (the original pipeline extension is not in the repo):
// each writer writes exactly what its reader reads and names that reader as its runtime reader, and the two serializers
// give BulletValue ("Type,expression") and Expression (infix) the XML text forms their readers parse.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Intermediate;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Utility;
using Range = IxteTia.Escapement.Utility.Range;

namespace IxteTia.Escapement.Pipeline
{
    /// <summary>
    /// Base for every writer here: it holds the runtime reader type that the subclass constructor
    /// passes in, so each writer class only supplies that type and its own Write body.
    /// </summary>
    public abstract class EngineWriter<T> : ContentTypeWriter<T>
    {
        private readonly Type reader;

        protected EngineWriter(Type reader)
        {
            this.reader = reader;
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // Builds "FullName, AssemblyName" with no version or culture, and gives it for every
            // target platform since targetPlatform is ignored; for a nested reader such as
            // Range.RangeReader the FullName part reads
            // "IxteTia.Escapement.Utility.Range+RangeReader".
            return reader.FullName + ", " + reader.Assembly.GetName().Name;
        }
    }

    [ContentTypeWriter]
    public class BulletValueWriter : EngineWriter<BulletValue>
    {
        public BulletValueWriter() : base(typeof(BulletValue.BulletValueReader)) { }

        protected override void Write(ContentWriter output, BulletValue value)
        {
            // The compiled binary form carries the same ToString text that BulletValueSerializer
            // writes into the XML, so one text format serves both paths.
            output.Write(value.ToString());
        }
    }

    [ContentTypeWriter]
    public class ExpressionWriter : EngineWriter<Expression>
    {
        public ExpressionWriter() : base(typeof(Expression.ExpressionReader)) { }

        protected override void Write(ContentWriter output, Expression value)
        {
            // Only the infix source text is stored, not any parsed form, so the expression is
            // rebuilt from text when it is read back.
            output.Write(value.Infix);
        }
    }

    [ContentTypeWriter]
    public class RangeWriter : EngineWriter<Range>
    {
        public RangeWriter() : base(typeof(Range.RangeReader)) { }

        protected override void Write(ContentWriter output, Range value)
        {
            // Minimum goes first and Maximum second; the reader takes the two values by position,
            // so changing this order would swap them silently.
            output.Write(value.Minimum);
            output.Write(value.Maximum);
        }
    }

    [ContentTypeWriter]
    public class GraphicWriter : EngineWriter<Graphic>
    {
        public GraphicWriter() : base(typeof(Graphic.GraphicReader)) { }

        protected override void Write(ContentWriter output, Graphic value)
        {
            // WriteRawObject writes the Component base data with Component's own writer and no
            // type header, so that data has to be read back raw and before the Graphic fields that
            // follow.
            output.WriteRawObject<Component>(value);
            // ContentWriter.Write(string) throws on null, so a missing asset name is stored as the
            // empty string, and a null name reads back the same as an empty one.
            output.Write(value.TextureAssetName ?? string.Empty);
            output.Write(value.Position);
            output.Write(value.Rotation);
            output.Write(value.Scale);
            output.Write(value.Origin);
            output.Write(value.Color);
            output.Write(value.FlipHorizontal);
            output.Write(value.FlipVertical);
        }
    }

    [ContentTypeWriter]
    public class BitmapFontWriter : EngineWriter<BitmapFont>
    {
        public BitmapFontWriter() : base(typeof(BitmapFont.BitmapFontReader)) { }

        protected override void Write(ContentWriter output, BitmapFont value)
        {
            output.Write(value.TextureAssetName ?? string.Empty);
            // WriteObject adds a type header and can record null, unlike the primitive Write
            // overloads used for the other fields.
            output.WriteObject(value.CharacterSet);
        }
    }

    [ContentTypeWriter]
    public class DialogueActorEntryWriter : EngineWriter<DialogueActorEntry>
    {
        public DialogueActorEntryWriter() : base(typeof(DialogueActorEntry.DialogueActorEntryReader)) { }

        protected override void Write(ContentWriter output, DialogueActorEntry value)
        {
            // Both names are turned from null into an empty string for the same reason as the
            // texture name in GraphicWriter.
            output.Write(value.ActorName ?? string.Empty);
            output.Write(value.ActorContentName ?? string.Empty);
            // Side is written through WriteObject with its type header, so it has to be read back
            // with the matching ReadObject call.
            output.WriteObject(value.Side);
            output.Write(value.InitialExpression);
        }
    }

    [ContentTypeSerializer]
    public class BulletValueSerializer : ContentTypeSerializer<BulletValue>
    {
        protected override BulletValue Deserialize(IntermediateReader input, ContentSerializerAttribute format, BulletValue existingInstance)
        {
            // Ignores existingInstance and always parses a new value from the element's text
            // content.
            return BulletValue.Parse(input.Xml.ReadContentAsString());
        }

        protected override void Serialize(IntermediateWriter output, BulletValue value, ContentSerializerAttribute format)
        {
            output.Xml.WriteString(value.ToString());
        }
    }

    [ContentTypeSerializer]
    public class ExpressionSerializer : ContentTypeSerializer<Expression>
    {
        protected override Expression Deserialize(IntermediateReader input, ContentSerializerAttribute format, Expression existingInstance)
        {
            // Builds a new Expression from the element text; existingInstance is ignored here too.
            return new Expression(input.Xml.ReadContentAsString());
        }

        protected override void Serialize(IntermediateWriter output, Expression value, ContentSerializerAttribute format)
        {
            output.Xml.WriteString(value.Infix);
        }
    }
}
