#version 110
// Full-screen quad (Screen.DrawFullscreenQuad): the corner is taken from the texture coordinate, so any quad or target size works.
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
// ===== pixel shader =====
#version 110
// GaussianBlur: one separable pass, 11 taps at SampleOffsets[i].xy (texture coordinates) weighted by SampleWeights[i].
uniform vec4 SampleOffsets[11];
uniform float SampleWeights[11];
uniform sampler2D s0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    vec4 c = vec4(0.0);
    for (int i = 0; i < 11; i++)
        c += texture2D(s0, v_uv + SampleOffsets[i].xy) * SampleWeights[i];
    gl_FragColor = c * v_color;
}
