#version 440 core
in vec3 vDirection;

// Points from the sun.
uniform vec3 _SunDirection;
uniform vec3 _GroundColor;
uniform vec3 _SkyHorizonColor;
uniform vec3 _SkyZenithColor;
uniform float _SunFocus;
uniform float _SunIntensity;

out vec4 fragColor;

void main()
{
    vec3 direction = normalize(vDirection);
    float aboveGround = smoothstep(-0.01, 0.0, direction.y);
    vec3 sky = mix(_SkyHorizonColor, _SkyZenithColor, pow(smoothstep(0.0, 0.4, direction.y), 0.35));
    float sun = pow(max(dot(direction, -_SunDirection), 0.0), _SunFocus) * _SunIntensity * aboveGround;
    fragColor = vec4(mix(_GroundColor, sky, aboveGround) + sun * _SkyHorizonColor, 1.0);
}
