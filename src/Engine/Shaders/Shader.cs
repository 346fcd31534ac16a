/*
 * Compiles a vertex and a fragment GLSL source file from disk into one linked GL program and
 * writes uniform values into it. Uniform locations are looked up once per name and then cached.
 * Every setter uses the ProgramUniform calls, which address the program by handle, so values can
 * be set whether or not Use has bound it; Use is needed only before drawing. Texture names get
 * texture units in the order they are first seen. Dispose deletes the program and must run while
 * the program's GL context is current.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text; 
using Color4 = OpenTK.Mathematics.Color4;

namespace VoxelGame.Engine.Shaders
{
    public class Shader : IDisposable
    {
        /// <summary>
        /// Holds both source paths joined by " || ", for example "a.vert || a.frag".
        /// </summary>
        private readonly string _shaderName = "Invalid";
        private readonly int _handle;
        public readonly bool UsesForwardRendering;
        /// <summary>
        /// Caches each name's location, including -1 for names the linked program lacks, so each
        /// name is queried from GL only once; GL ignores uploads to location -1.
        /// </summary>
        private readonly Dictionary<string, int> _storedUniforms = new();
        /// <summary>
        /// Maps a sampler uniform name to the texture unit it was given; _nextTextureId is the next
        /// unused unit.
        /// </summary>
        private readonly Dictionary<string, int> _textureNameToIndex = new();
        private int _nextTextureId = 0;
        private bool shaderHasBeenDisposed = false;

        /// <summary>
        /// Compile errors are only written to the console; construction still links the program and
        /// returns.
        /// </summary>
        public Shader(string vertexShaderPath, string fragementShaderPath, bool usesForwardRendering = false)
        {
            _shaderName = vertexShaderPath + " || " + fragementShaderPath;
            UsesForwardRendering = usesForwardRendering;

            Console.WriteLine("Loading Shader, Vertex: " + vertexShaderPath + ", Fragment: " + fragementShaderPath);
            int vertexShader;
            // The reader throws if the file cannot be opened, so a bad path stops construction
            // before any GL object is made.
            using (StreamReader reader = new StreamReader(vertexShaderPath, Encoding.UTF8))
            {
                string shaderSource = reader.ReadToEnd();
                vertexShader = GL.CreateShader(ShaderType.VertexShader);
                GL.ShaderSource(vertexShader, shaderSource);
                GL.CompileShader(vertexShader);
                string infoLogVert = GL.GetShaderInfoLog(vertexShader);
                if (!String.IsNullOrEmpty(infoLogVert))
                {
                    Console.WriteLine("Vertex shader failed, " + vertexShaderPath + ", Error: " + infoLogVert);
                }
            }

            int fragmentShader;
            using (StreamReader reader = new StreamReader(fragementShaderPath, Encoding.UTF8))
            {
                string shaderSource = reader.ReadToEnd();
                fragmentShader = GL.CreateShader(ShaderType.FragmentShader);
                GL.ShaderSource(fragmentShader, shaderSource);
                GL.CompileShader(fragmentShader);
                string infoLogFrag = GL.GetShaderInfoLog(fragmentShader);
                if (!String.IsNullOrEmpty(infoLogFrag))
                {
                    Console.WriteLine("Fragment shader failed, " + fragementShaderPath + ", Error: " + infoLogFrag);
                }
            }

            // Both stages are attached before linking so the program combines them.
            _handle = GL.CreateProgram();
            GL.AttachShader(_handle, vertexShader);
            GL.AttachShader(_handle, fragmentShader);

            GL.LinkProgram(_handle);

            // Once linked, the program holds its own executable, so the separate shader objects
            // are no longer needed.
            GL.DetachShader(_handle, vertexShader);
            GL.DeleteShader(vertexShader);
            GL.DeleteShader(fragmentShader);

            GL.DetachShader(_handle, fragmentShader);
        }

        public int GetAttribLocation(string attribName)
        {
            return GL.GetAttribLocation(_handle, attribName);
        }

        public int GetUniformLocation(string uniformName)
        {
            // Returns the cached location if the name was queried before; otherwise it asks GL and
            // stores the answer.
            if (_storedUniforms.TryGetValue(uniformName, out var value)) return value;

            var location = GL.GetUniformLocation(_handle, uniformName);
            _storedUniforms.Add(uniformName, location);

            return location;
        }

        public void SetModelTransform(Matrix4 model)
        {
            // The true argument makes GL transpose the matrix as it uploads it; every matrix
            // setter here does the same, so all matrices reach GLSL in one orientation.
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation("modelMatrix"), true, ref model);
        }

        public void SetViewMatrix(Matrix4 viewMatrix)
        {
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation("viewMatrix"), true, ref viewMatrix);
        }

        public void SetViewProjectionMatrix(Matrix4 viewProjectionMatrix)
        {
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation("viewProjectionMatrix"), true, ref viewProjectionMatrix);
        }
        public void SetProjectionMatrix(Matrix4 projectionMatrix)
        {
            // The inverse is computed here so the projection and its inverse are always uploaded
            // together and stay consistent.
            Matrix4 inverted = projectionMatrix.Inverted();
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation("projectionMatrix"), true, ref projectionMatrix);
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation("inverseProjectionMatrix"), true, ref inverted);
        }
        public void SetCameraToWorldMatrix(Matrix4 cameraToWorld)
        {
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation("cameraToWorldMatrix"), true, ref cameraToWorld);
        }

        public void SetInt(string name, int value)
        {
            GL.ProgramUniform1(_handle, GetUniformLocation(name), value);
        }
        public void SetFloat(string name, float value)
        {
            GL.ProgramUniform1(_handle, GetUniformLocation(name), value);
        }
        public void SetColor(string name, Color4 color)
        {
            GL.ProgramUniform4(_handle, GetUniformLocation(name), color);
        }
        /// <summary>
        /// Drops alpha and sends the colour as a three-component vector.
        /// </summary>
        public void SetColorRGB(string name, Color4 color)
        {
            SetVector(name, new Vector3(color.R, color.G, color.B));
        }
        public void SetUVec3(string name, Vector3i vector)
        {
            GL.ProgramUniform3(_handle, GetUniformLocation(name), vector);
        }
        public void SetVector2(string name, Vector2 vector)
        {
            GL.ProgramUniform2(_handle, GetUniformLocation(name), vector);
        }

        public void SetVector(string name, Vector3 vector)
        {
            GL.ProgramUniform3(_handle, GetUniformLocation(name), vector);
        }
        /// <summary>
        /// Flattens the vectors into one float array; for example (1,2,3) and (4,5,6) become
        /// [1,2,3,4,5,6]. length is the number of vec3 elements uploaded and should not exceed
        /// vector.Length.
        /// </summary>
        public void SetVector(string name, Vector3[] vector, int length)
        {
            float[] cols = new float[vector.Length * 3];
            for (int i = 0; i < vector.Length; i++)
            {
                cols[i * 3] = vector[i].X;
                cols[i * 3 + 1] = vector[i].Y;
                cols[i * 3 + 2] = vector[i].Z;
            }
            GL.ProgramUniform3(_handle, GetUniformLocation(name), length, cols);
        }
        public void SetVector(string name, Vector4 vector)
        {
            GL.ProgramUniform4(_handle, GetUniformLocation(name), vector);
        }

        public void SetMatrix(string name, Matrix4 matrix)
        {
            GL.ProgramUniformMatrix4(_handle, GetUniformLocation(name), true, ref matrix);
        }

        /// <summary>
        /// The first call for a name gives it the next unit and points the sampler uniform at that
        /// unit; for example "albedo" then "normal" get units 0 and 1, and later calls reuse them.
        /// </summary>
        public void ModifyTexture(string textureName, int texture, TextureTarget target = TextureTarget.Texture2D)
        {
            if (!_textureNameToIndex.TryGetValue(textureName, out var id))
            {
                id = _nextTextureId;
                _textureNameToIndex.Add(textureName, _nextTextureId);
                SetInt(textureName, _nextTextureId);
                _nextTextureId += 1;
            }
            // The unit is made active before binding, so the texture lands on that unit; it stays
            // the active unit afterwards.
            GL.ActiveTexture(TextureUnit.Texture0 + id);

            GL.BindTexture(target, texture);
        }

        /// <summary>
        /// Binds the program for the draw calls that follow.
        /// </summary>
        public void Use()
        {
            GL.UseProgram(_handle);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes sure the program is only deleted once, however many times Dispose is
            // called. The finalizer runs on the collector's thread, which has no GL context, so
            // only Dispose deletes it.
            if (disposing && !shaderHasBeenDisposed)
            {
                GL.DeleteProgram(_handle);
                shaderHasBeenDisposed = true;
            }
        }
        /// <summary>
        /// Passes false so no GL call is made from the finalizer.
        /// </summary>
        ~Shader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
