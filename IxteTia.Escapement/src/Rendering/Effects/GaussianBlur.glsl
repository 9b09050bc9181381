#include "Quad.vert"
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
