/*
 * Holds one box's translation, scale, rotation, texture path and selection flag, and draws it with
 * XNA models that every instance shares. The setters only mark the cached world matrix as dirty.
 * updateMatrix rebuilds it lazily, the next time render or a transform getter needs it. The static
 * loadResources must run before any box is rendered, because it loads the cube models, binds their
 * shaders and creates the shared TextureManager that render asks for textures. getXMLBox and the
 * XMLBox constructor convert to and from the stored form, and that constructor routes the stored
 * values through the checking setters.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    // represents a simple Box object
    class Box
    {
        // properties
        private Vector3 m_translation = Vector3.Zero;
        private Vector3 m_scale = Vector3.One;
        private Quaternion m_rotation = Quaternion.Identity;
        private string m_textureFilename = "";
        private bool m_isSelected = false;

        /// <summary>
        /// Cached scale * rotation * translation matrix; it is only valid while m_updateMatrix is
        /// false.
        /// </summary>
        private Matrix m_modelMatrix;
        /// <summary>
        /// The same cached product without the rotation term, built in the same pass.
        /// </summary>
        private Matrix m_modelMatrixWithoutRotation;
        /// <summary>
        /// Dirty flag, set whenever translation, scale or rotation changes. It starts true so that
        /// the first read builds the matrices.
        /// </summary>
        private bool m_updateMatrix = true;

        /// <summary>
        /// These static models, effects and texture manager are shared by all boxes and stay null
        /// until loadResources runs.
        /// </summary>
        private static Model m_cube = null;
        private static Model m_selectedCube = null;
        private static Effect m_cubeEffect = null;
        private static Effect m_selectedCubeEffect = null;
        private static TextureManager m_textureManager = null;
        
        // used for other objects
        private GraphicsDeviceManager m_graphics = null;

        public static Model cubeModel
        {
            get { return m_cube; }
        }

        /// <summary>
        /// Creates an unselected, untextured box at the origin with unit scale and no rotation.
        /// </summary>
        public Box(GraphicsDeviceManager graphics)
        {
            m_graphics = graphics;

            m_translation = Vector3.Zero;
            m_scale = Vector3.One;
            m_rotation = Quaternion.Identity;
            m_textureFilename = "";

            m_isSelected = false;
            m_updateMatrix = true;      // forces update
        }

        /// <summary>
        /// Starts from the same defaults and then copies the XMLBox through the setters. A stored
        /// scale with any component &lt;= 0 leaves the scale at (1,1,1), and a texture path whose
        /// file does not exist leaves the texture empty.
        /// </summary>
        public Box(GraphicsDeviceManager graphics, XMLBox xmlBox)
        {
            m_graphics = graphics;

            m_translation = Vector3.Zero;
            m_scale = Vector3.One;
            m_rotation = Quaternion.Identity;
            m_textureFilename = "";

            m_isSelected = false;
            m_updateMatrix = true;      // forces update

            // now copy the infos
            setTranslation(xmlBox.translation);
            setScale(xmlBox.scale);
            setRotation(xmlBox.rotation);
            setTextureFilename(xmlBox.texturePath);
        }

        /// <summary>
        /// Snapshots the four stored values; the selection state is not included.
        /// </summary>
        internal XMLBox getXMLBox()
        {
            XMLBox box = new XMLBox();
            
            box.translation = m_translation;
            box.scale = m_scale;
            box.rotation = m_rotation;
            box.texturePath = m_textureFilename;

            return box;
        }

        // call this at every get method to speed up things
        private void updateMatrix()
        {
            // Rebuilds both matrices only when they are marked dirty, so repeated reads between
            // changes cost nothing. XNA multiplies row vectors, so scale applies first, then
            // rotation, then translation. For example, scale (2,1,1) followed by translation
            // (5,0,0) maps local (1,0,0) to (7,0,0).
            if (m_updateMatrix == true)
            {
                m_modelMatrixWithoutRotation = Matrix.CreateScale(m_scale) * Matrix.CreateTranslation(m_translation);
                m_modelMatrix = Matrix.CreateScale(m_scale) * Matrix.CreateFromQuaternion(m_rotation) * Matrix.CreateTranslation(m_translation);

                m_updateMatrix = false;
            }
        }

        // -------- translation ---------
        public Vector3 getTranslation()
        {
            return m_translation;
        }

        public void setTranslation(Vector3 translation)
        {
            m_translation = translation;
            m_updateMatrix = true;
        }

        public void addTranslation(Vector3 translation)
        {
            m_translation += translation;
            m_updateMatrix = true;
        }

        // ------ scale ----------
        public Vector3 getScale()
        {
            return m_scale;
        }

        public void setScale(Vector3 scale)
        {
            // Rejects the whole vector if any component is zero or negative and keeps the previous
            // scale, so (2, 0, 1) is ignored. The caller gets no signal that this happened.
            if ((scale.X > 0.0f) &&
                (scale.Y > 0.0f) &&
                (scale.Z > 0.0f))
            {
                m_scale = scale;
                m_updateMatrix = true;
            }
        }

        public void scaleBy(Vector3 scale)
        {
            // in case of x=0, can be changed later
            if ((scale.X > 0.0f) &&
                (scale.Y > 0.0f) &&
                (scale.Z > 0.0f))
            {
                // Multiplies component by component: (2,1,1) scaled by (0.5,3,1) becomes (1,3,1).
                // The same positivity check guards it.
                m_scale *= scale;
                m_updateMatrix = true;
            }
        }

        // ----- rotation -----
        public Quaternion getRotation()
        {
            return m_rotation;
        }

        public void setRotation(Quaternion rotation)
        {
            m_rotation = rotation;
            m_updateMatrix = true;
        }

        public void addRotation(Quaternion rotation)
        {
            // Quaternion.Concatenate yields the current rotation followed by the given one, so the
            // added rotation is applied after the existing one.
            m_rotation = Quaternion.Concatenate(m_rotation, rotation);
            m_updateMatrix = true;
        }

        // --------- other -------------
        public bool getSelectedStatus()
        {
            return m_isSelected;
        }

        public void setSelectedStatus(bool selected)
        {
            // Selection does not affect the matrices, so the dirty flag is left alone.
            m_isSelected = selected;
        }

        public string getTextureFilename()
        {
            return m_textureFilename;
        }

        public bool setTextureFilename(string filename)
        {
            // Accepts the empty string, which means no texture, or the path of an existing file.
            // Otherwise the old filename stays and false is returned.
            if ((filename == "") || (File.Exists(filename)))
            {
                m_textureFilename = filename;
                return true;
            }
            else return false;
        }

        // -------- static methods ----------
        public static void loadResources(GraphicsDeviceManager graphics, ContentManager content)
        {
            // Must run once before any box renders. The model and shader names are resolved by the
            // ContentManager.
            m_cube = content.Load<Model>("Models\\cube");
            m_selectedCube = content.Load<Model>("Models\\selectedCube");
            m_cubeEffect = content.Load<Effect>("Shader\\CubeShader");
            m_selectedCubeEffect = content.Load<Effect>("Shader\\SelectedCubeShader");

            // Binding the effects here means render only has to set parameters. The plain cube and
            // the selection shell each get their own shader.
            foreach (ModelMesh mesh in m_cube.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_cubeEffect;

            foreach (ModelMesh mesh in m_selectedCube.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = m_selectedCubeEffect;

            // Creates the single texture manager for all boxes; it caches loaded textures by file
            // path.
            m_textureManager = new TextureManager(graphics);
        }

        public static void unloadResources()
        {
            // Frees only the cached textures; models and effects are not released here.
            m_textureManager.freeResources();
        }

        // --------- methods ------------
        public void render(Matrix viewProj)
        {
            // update model matrix
            updateMatrix();

            // build worldViewProj matrix
            Matrix worldViewProj = m_modelMatrix * viewProj;

            // render the box
            Matrix[] boneTransforms = new Matrix[m_cube.Bones.Count];
            // Model bones can carry their own transforms, so each mesh's absolute bone transform
            // is put in front of the box's world-view-projection.
            m_cube.CopyAbsoluteBoneTransformsTo(boneTransforms);

            foreach (ModelMesh mesh in m_cube.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["g_worldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldViewProj);
                    // An empty filename switches texturing off in the shader, and getTexture then
                    // returns null for the texture parameter.
                    effect.Parameters["g_useTexture"].SetValue(m_textureFilename != "");
                    effect.Parameters["g_texture"].SetValue(m_textureManager.getTexture(m_textureFilename));
                }
                mesh.Draw();
            }

            // render the selected box
            if (m_isSelected == true)
            {
                boneTransforms = new Matrix[m_selectedCube.Bones.Count];
                m_selectedCube.CopyAbsoluteBoneTransformsTo(boneTransforms);

                // The selection shell is scaled by 5% in the box's local space before the box
                // transform, so it encloses the box at any scale or rotation.
                worldViewProj = Matrix.CreateScale(new Vector3(1.05f, 1.05f, 1.05f)) * m_modelMatrix * viewProj;

                // The cull mode and blend enable are saved so they can be put back after the
                // translucent shell is drawn.
                CullMode originalMode = m_graphics.GraphicsDevice.RenderState.CullMode;
                bool blendingEnable = m_graphics.GraphicsDevice.RenderState.AlphaBlendEnable;
                m_graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                // Standard alpha blending: the shell's alpha weights its colour against what is
                // already on screen.
                m_graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                m_graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

                // XNA treats clockwise-wound triangles as front faces, so culling them here draws
                // only the shell's back faces in this first pass.
                m_graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

                foreach (ModelMesh mesh in m_selectedCube.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                        effect.Parameters["g_worldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldViewProj);

                    mesh.Draw();
                }

                // The second pass draws the front faces over the back ones, so the translucent
                // shell blends in far-to-near order.
                m_graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

                foreach (ModelMesh mesh in m_selectedCube.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                        effect.Parameters["g_worldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * worldViewProj);

                    mesh.Draw();
                }

                // restore settings
                m_graphics.GraphicsDevice.RenderState.AlphaBlendEnable = blendingEnable;
                m_graphics.GraphicsDevice.RenderState.CullMode = originalMode;
            }
        }

        /// <summary>
        /// Returns the scale-rotation-translation matrix, rebuilding it first if any transform
        /// changed.
        /// </summary>
        public Matrix getTransformMatrix()
        {
            updateMatrix();
            return m_modelMatrix;
        }

        /// <summary>
        /// Like getTransformMatrix, but with only scale and translation.
        /// </summary>
        public Matrix getTransformMatrixWithoutRotation()
        {
            updateMatrix();
            return m_modelMatrixWithoutRotation;
        }
    }
}
