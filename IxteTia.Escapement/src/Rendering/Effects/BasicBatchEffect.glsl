// BasicBatchEffect: sprites, glyphs, particles and full-screen quads (VertexPositionColorTexture); pixel position * MatrixTransform.
#include "Sprite.vert"
// ===== pixel shader =====
#version 110
uniform sampler2D s0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    gl_FragColor = texture2D(s0, v_uv) * v_color;
}
