/*
 * Defines the per-vertex layout used to draw bullets: a Short2 corner, a PositionRotation triple,
 * a color and texture coordinates. A matching VertexDeclaration is built once in the static
 * constructor and exposed through IVertexType.
 */
namespace IxteTia.Escapement.Ballistics {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Graphics.PackedVector;
    using System.Diagnostics;

    [DebuggerDisplay("{PositionRotation}")]
    public struct BulletVertex : IVertexType {
        public Short2 Corner;
        public Vector3 PositionRotation;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static readonly VertexDeclaration VertexDeclaration;

        VertexDeclaration IVertexType.VertexDeclaration {
            get {
                return VertexDeclaration;
            }
        }

        static BulletVertex() {
            // Byte offsets follow field order: the 4-byte Short2 at 0, the 12-byte Vector3 at 4,
            // Color at 16 and Vector2 at 20, 28 bytes in all. The two Position elements are told
            // apart by usage index 0 and 1.
            VertexDeclaration = new VertexDeclaration(new VertexElement[] {
                new VertexElement(sizeof(float) * 0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
                new VertexElement(sizeof(float) * 1, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
                new VertexElement(sizeof(float) * 4, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElement(sizeof(float) * 5, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
            });
        }
    }
}
