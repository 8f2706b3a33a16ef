// A stand-in for the XNA Framework's graphics: a plain renderer that draws nothing but the clear
// colour. It keeps the render states, effect parameters and model data that BoxEdit3D sets and
// reads, so its own code runs as it would on a real device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }

    public enum Blend { SourceAlpha, InverseSourceAlpha }

    public enum BufferUsage { None }

    public enum PrimitiveType { TriangleStrip }

    public class RenderState
    {
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public struct Viewport
    {
        public int Width;
        public int Height;
    }

    public class GraphicsDevice
    {
        private GraphicsDeviceManager m_manager;
        /// <summary>The game's window while it runs, null before and after.</summary>
        internal Form m_window;

        internal GraphicsDevice(GraphicsDeviceManager manager)
        {
            m_manager = manager;
        }

        public RenderState RenderState { get; } = new RenderState();

        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>The window's client size, or the preferred back-buffer size without a window.</summary>
        public Viewport Viewport
        {
            get
            {
                if (m_window != null)
                    return new Viewport { Width = m_window.ClientSize.Width, Height = m_window.ClientSize.Height };
                return new Viewport { Width = m_manager.PreferredBackBufferWidth, Height = m_manager.PreferredBackBufferHeight };
            }
        }

        /// <summary>Paints the window's background in the colour.</summary>
        public void Clear(Color color)
        {
            if (m_window != null)
                m_window.BackColor = color.m_color;
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) { }
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[2];
    }

    /// <summary>Holds no data: nothing on this renderer reads a vertex buffer.</summary>
    public class VertexBuffer
    {
        public VertexBuffer(GraphicsDevice device, Type vertexType, int elementCount, BufferUsage usage) { }

        public void SetData<T>(T[] data) { }
    }

    public class Texture2D : IDisposable
    {
        private Texture2D() { }

        /// <summary>Opens the image for real; a file that is not an image throws.</summary>
        public static Texture2D FromFile(GraphicsDevice device, string filename)
        {
            using (System.Drawing.Image.FromFile(filename)) { }
            return new Texture2D();
        }

        /// <summary>The image is not kept after FromFile, so there is nothing to release.</summary>
        public void Dispose() { }
    }

    public class EffectParameter
    {
        /// <summary>The last value set: a Matrix, bool, float or Texture2D (null allowed).</summary>
        internal object m_value;

        public void SetValue(Matrix value) { m_value = value; }
        public void SetValue(bool value) { m_value = value; }
        public void SetValue(float value) { m_value = value; }
        public void SetValue(Texture2D value) { m_value = value; }
    }

    public class EffectParameterCollection
    {
        private Dictionary<string, EffectParameter> m_parameters = new Dictionary<string, EffectParameter>();

        /// <summary>The stand-in has no compiled shader, so every name that is asked for exists.</summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!m_parameters.TryGetValue(name, out parameter))
                    m_parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public List<EffectPass> Passes { get; } = new List<EffectPass> { new EffectPass() };
    }

    public class Effect
    {
        internal Effect() { }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public List<EffectTechnique> Techniques { get; } = new List<EffectTechnique> { new EffectTechnique() };

        public void CommitChanges() { }
        public void Begin() { }
        public void End() { }
    }

    public class ModelBone
    {
        public int Index { get; internal set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        public ModelBone ParentBone { get; internal set; }
        public List<ModelMeshPart> MeshParts { get; } = new List<ModelMeshPart>();

        public IEnumerable<Effect> Effects
        {
            get { return MeshParts.Select(part => part.Effect); }
        }

        /// <summary>Draws the parts with their effects: nothing, on this renderer.</summary>
        public void Draw() { }
    }

    public class Model
    {
        public List<ModelBone> Bones { get; } = new List<ModelBone>();
        public List<ModelMesh> Meshes { get; } = new List<ModelMesh>();
        public object Tag { get; set; }

        /// <summary>Every bone's transform relative to the model: the loaded bones sit at its origin.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in Bones)
                destinationBoneTransforms[bone.Index] = Matrix.Identity;
        }
    }
}
