#include "Quad.vert"
// ===== pixel shader =====
#version 110
// BloomComposite: s0 = scene (base), s1 = blurred bright pass (bloom); each is saturation-adjusted and scaled, the base
// is darkened where the bloom is bright, then the two are added.
uniform float PowFactor;
uniform float BloomIntensity;
uniform float BloomSaturation;
uniform float BaseIntensity;
uniform float BaseSaturation;
uniform sampler2D s0;
uniform sampler2D s1;
varying vec4 v_color;
varying vec2 v_uv;
vec4 saturation(vec4 c, float amount)
{
    return vec4(mix(vec3(dot(c.rgb, vec3(0.3, 0.59, 0.11))), c.rgb, amount), c.a);
}
void main()
{
    vec4 bloom = pow(max(saturation(texture2D(s1, v_uv), BloomSaturation), 0.0), vec4(PowFactor)) * BloomIntensity;
    vec4 base = saturation(texture2D(s0, v_uv), BaseSaturation) * BaseIntensity;
    gl_FragColor = (base * (1.0 - clamp(bloom, 0.0, 1.0)) + bloom) * v_color;
}
