#version 440 core
in vec2 vUV;

uniform sampler2D albedo;
uniform vec4 tint;
// Shown share of the image: X from the left edge, Y from the bottom edge (v = 0 is the top).
uniform float progressX;
uniform float progressY;

out vec4 fragColor;

void main()
{
    if (vUV.x > progressX || 1.0 - vUV.y > progressY) discard;
    fragColor = texture(albedo, vUV) * tint;
}
