// Transition: wipes in s0 (the overlay layer) where the swipe texture s1 is darker than TransitionAmount (0 = hidden, 1 = all shown).
#include "Sprite.vert"
// ===== pixel shader =====
#version 110
uniform float TransitionAmount;
uniform sampler2D s0;
uniform sampler2D s1;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    float shown = clamp((TransitionAmount * 1.1 - texture2D(s1, v_uv).r) * 10.0, 0.0, 1.0);
    gl_FragColor = texture2D(s0, v_uv) * shown * v_color;
}
