#version 110
// BulletEffect: one triangle per bullet (BulletVertex). The Corner (quarter pixels, pointing along +x) is rotated by
// PositionRotation.z and added in clip space, scaled by ViewportScale = (0.5 / aspect, -0.5) per 720 lines, to the bullet's
// pixel position PositionRotation.xy transformed by View * Projection.
uniform mat4 View;
uniform mat4 Projection;
uniform vec2 ViewportScale;
uniform vec4 posFixup;
attribute vec4 a_position0;
attribute vec4 a_position1;
attribute vec4 a_color0;
attribute vec4 a_texcoord0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    float c = cos(a_position1.z), s = sin(a_position1.z);
    vec2 corner = vec2(a_position0.x * c - a_position0.y * s, a_position0.x * s + a_position0.y * c);
    v_color = a_color0;
    v_uv = a_texcoord0.xy;
    gl_Position = vec4(a_position1.xy, 0.0, 1.0) * View * Projection;
    gl_Position.xy += corner * ViewportScale * (gl_Position.w / 720.0);
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
}
// ===== pixel shader =====
#version 110
uniform sampler2D s0;
varying vec4 v_color;
varying vec2 v_uv;
void main()
{
    gl_FragColor = texture2D(s0, v_uv) * v_color;
}
