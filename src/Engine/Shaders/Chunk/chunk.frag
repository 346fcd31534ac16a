#version 440 core
in vec3 vPosition;
in vec3 vUV;
in vec3 vNormal;

uniform sampler2DArray albedo;
uniform sampler2DArray occlusionRoughnessMetallic;
uniform vec4 albedoTint;
uniform vec3 occlusionRoughnessMetallicTint;

layout(location = 0) out vec3 gPosition;
layout(location = 1) out vec3 gNormal;
layout(location = 2) out vec3 gAlbedo;
layout(location = 3) out vec3 gOcclusionRoughnessMetallic;

void main()
{
    vec4 color = texture(albedo, vUV) * albedoTint;
    // Alpha test: the cut-outs of plants, leaves and glass.
    if (color.a < 0.5) discard;
    gPosition = vPosition;
    gNormal = normalize(vNormal);
    gAlbedo = color.rgb;
    gOcclusionRoughnessMetallic = texture(occlusionRoughnessMetallic, vUV).rgb * occlusionRoughnessMetallicTint;
}
