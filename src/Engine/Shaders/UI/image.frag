#version 440 core
in vec2 vUV;

uniform sampler2D albedo;
uniform vec4 tint;

out vec4 fragColor;

void main()
{
    fragColor = texture(albedo, vUV) * tint;
}
