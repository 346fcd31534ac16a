#version 440 core
in vec3 position;

// Built with the camera at the origin, so the cube turns with the view only.
uniform mat4 viewProjectionMatrix;

out vec3 vDirection;

void main()
{
    vDirection = position;
    // z = w puts the sky at depth 1, behind everything drawn.
    gl_Position = (vec4(position, 1.0) * viewProjectionMatrix).xyww;
}
