#include "Quad.vert"
// ===== pixel shader =====
#version 110
// BrightPass: keeps only what is brighter than Threshold, rescaled to 0..1.
uniform float Threshold;
uniform sampler2D s0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    gl_FragColor = clamp((texture2D(s0, v_uv) - Threshold) / (1.0 - Threshold), 0.0, 1.0) * v_color;
}
