/*
 * Draws a flat 50 by 50 unit square on the y = 0 plane through a loaded shader, with alpha
 * blending enabled. loadResources must run once before render, because it builds the four vertices
 * and loads the effect. render then draws them as a two-triangle strip with the caller's
 * view-projection matrix and puts back the device settings it saved.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BoxEdit3D
{
    class Floor
    {
        private const float m_size = 25.0f;

        /**
         * The shader resource for the floor
         */
        private Effect m_floorEffect;

        /**
         * The vertex declaration for the floor
         */
        private VertexDeclaration m_vertexDeclaration;

        /**
         * The vertex buffer for the floor
         */
        private VertexBuffer m_vertexBuffer;

        /**
         * The vertex storage
         */
        private VertexPositionTexture[] m_vertexData;

        /**
         * The parent graphics device manager
         */
        GraphicsDeviceManager m_graphics;

        /// <summary>
        /// Only stores the manager; no device resources exist until loadResources runs.
        /// </summary>
        public Floor(GraphicsDeviceManager graphics)
        {
            m_graphics = graphics;
        }

        /**
         * Initializes the resources of the floor
         */
        public void loadResources(ContentManager content)
        {
            m_vertexData = new VertexPositionTexture[4];
            // This corner order makes a triangle strip of triangles 0-1-2 and 1-2-3, which covers
            // the whole square.
            m_vertexData[0].Position = new Vector3(-m_size, 0, -m_size);
            m_vertexData[1].Position = new Vector3(m_size, 0, -m_size);
            m_vertexData[2].Position = new Vector3(-m_size, 0, m_size);
            m_vertexData[3].Position = new Vector3(m_size, 0, m_size);

            // Texture coordinates span 0 to 1 across the square, with v = 1 on the -Z edge and v =
            // 0 on the +Z edge.
            m_vertexData[0].TextureCoordinate = new Vector2(0, 1);
            m_vertexData[1].TextureCoordinate = new Vector2(1, 1);
            m_vertexData[2].TextureCoordinate = new Vector2(0, 0);
            m_vertexData[3].TextureCoordinate = new Vector2(1, 0);

            m_vertexDeclaration = new VertexDeclaration(m_graphics.GraphicsDevice, VertexPositionTexture.VertexElements);

            m_vertexBuffer = new VertexBuffer(m_graphics.GraphicsDevice, typeof(VertexPositionTexture), 4, BufferUsage.None);
            m_vertexBuffer.SetData<VertexPositionTexture>(m_vertexData);

            m_floorEffect = content.Load<Effect>("Shader/FloorShader");
            // Sets the shader's g_numberOfLines parameter to 50 once, at load time.
            m_floorEffect.Parameters["g_numberOfLines"].SetValue(50.0f);
        }

        public void render(Matrix viewProjMatrix)
        {
            // Saves the cull mode, vertex declaration and alpha-blend flag so they can be restored
            // after the draw.
            CullMode cullMode = m_graphics.GraphicsDevice.RenderState.CullMode;
            VertexDeclaration vertexDeclaration = m_graphics.GraphicsDevice.VertexDeclaration;

            // Turning culling off keeps the square visible from below as well as above, whatever
            // its winding.
            m_graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            bool origAlphaBlend = m_graphics.GraphicsDevice.RenderState.AlphaBlendEnable;
            m_graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            m_graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            m_graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            m_graphics.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            m_floorEffect.Parameters["g_worldViewProj"].SetValue(viewProjMatrix);
            // Commits the new matrix before the pass begins, so the draw uses this call's
            // view-projection.
            m_floorEffect.CommitChanges();
            m_floorEffect.Begin();
            m_floorEffect.Techniques[0].Passes[0].Begin();
            // Draws straight from the vertex array: two primitives for the four strip vertices.
            m_graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, m_vertexData, 0, 2);
            m_floorEffect.Techniques[0].Passes[0].End();
            m_floorEffect.End();

            m_graphics.GraphicsDevice.RenderState.AlphaBlendEnable = origAlphaBlend;
            m_graphics.GraphicsDevice.RenderState.CullMode = cullMode;
            m_graphics.GraphicsDevice.VertexDeclaration = vertexDeclaration;
        }
    }
}
