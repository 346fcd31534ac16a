#version 440 core
in vec2 vUV;

uniform sampler2D albedo;
uniform sampler2D dither;

out vec4 fragColor;

void main()
{
    vec4 color = texture(albedo, vUV);
    // No blending: alpha becomes the share of screen pixels kept, tiled by the dither pattern.
    if (color.a <= texture(dither, gl_FragCoord.xy / vec2(textureSize(dither, 0))).r) discard;
    fragColor = vec4(color.rgb, 1.0);
}
