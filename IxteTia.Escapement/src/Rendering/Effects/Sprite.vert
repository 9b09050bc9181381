#version 110
// Vertex shader of BasicBatchEffect and Transition (VertexPositionColorTexture): pixel position * MatrixTransform.
uniform mat4 MatrixTransform;
uniform vec4 posFixup;
attribute vec4 a_position0;
attribute vec4 a_color0;
attribute vec4 a_texcoord0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    v_color = a_color0;
    v_uv = a_texcoord0.xy;
    gl_Position = a_position0 * MatrixTransform;
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
}
