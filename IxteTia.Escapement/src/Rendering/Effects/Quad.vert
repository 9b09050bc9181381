#version 110
// Vertex shader of BrightPass, GaussianBlur and BloomComposite: a full-screen quad (Screen.DrawFullscreenQuad); the corner is
// taken from the texture coordinate, so any quad or target size works.
uniform vec4 posFixup;
attribute vec4 a_color0;
attribute vec4 a_texcoord0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    v_color = a_color0;
    v_uv = a_texcoord0.xy;
    gl_Position = vec4(a_texcoord0.x * 2.0 - 1.0, 1.0 - a_texcoord0.y * 2.0, 0.0, 1.0);
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
}
