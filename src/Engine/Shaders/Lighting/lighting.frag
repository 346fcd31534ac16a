#version 440 core
in vec2 vUV;

uniform sampler2D gPosition;
uniform sampler2D gNormal;
uniform sampler2D gAlbedo;
uniform sampler2D gOcclusionRoughnessMetallic;
uniform sampler2D depthBuffer;
uniform sampler2D shadowMap;
uniform mat4 shadowMatrix;
uniform vec3 lightColor;
// Points towards the sun.
uniform vec3 lightDir;
uniform vec3 ambientColor;
uniform float ambientIntensity;

out vec4 fragColor;

void main()
{
    // The scene's depth goes on, so the sky and forward objects depth-test against the scene;
    // where nothing was drawn it stays 1 and this fragment fails the test.
    gl_FragDepth = texture(depthBuffer, vUV).r;

    vec3 position = texture(gPosition, vUV).xyz;
    vec3 normal = normalize(texture(gNormal, vUV).xyz);
    vec3 albedo = pow(texture(gAlbedo, vUV).rgb, vec3(2.2));
    float occlusion = texture(gOcclusionRoughnessMetallic, vUV).r;

    // Shadow test by hand: the map holds the nearest depth the sun saw (its polygon offset is the
    // bias), and the point moves a little off its surface so faces edge-on to the sun do not
    // shadow themselves. Outside the map the border depth 1 leaves it lit.
    vec4 shadowClip = vec4(position + normal * 0.05, 1.0) * shadowMatrix;
    vec3 shadowCoord = shadowClip.xyz / shadowClip.w * 0.5 + 0.5;
    float lit = shadowCoord.z > texture(shadowMap, shadowCoord.xy).r ? 0.0 : 1.0;

    float diffuse = max(dot(normal, normalize(lightDir)), 0.0);
    vec3 light = lightColor * diffuse * lit + ambientColor * ambientIntensity;
    fragColor = vec4(pow(albedo * light * occlusion, vec3(1.0 / 2.2)), 1.0);
}
