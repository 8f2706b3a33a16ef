using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BoxEdit3D
{
    // represents a texture manager (not optimized)
    class TextureManager
    {
        private GraphicsDeviceManager m_graphics;
        /// <summary>
        /// Textures are keyed by the exact filename string, so two spellings of one path load two
        /// copies.
        /// </summary>
        private Dictionary<string, Texture2D> m_textures = new Dictionary<string, Texture2D>();

        public TextureManager(GraphicsDeviceManager graphics)
        {
            m_graphics = graphics;
        }

        // tries to find the texture in the dict. reloads from memory
        public Texture2D getTexture(string filename)
        {
            Texture2D texture = null;

            // An empty filename always returns null, without a lookup or a disk access.
            if (filename != "")
            {
                if (m_textures.TryGetValue(filename, out texture) == false)
                {
                    // load a new texture from the file
                    if (File.Exists(filename))
                    {
                        try
                        {
                            // A file that fails to load is not cached, so it is retried on every
                            // call, which means every frame for every box using it.
                            texture = Texture2D.FromFile(m_graphics.GraphicsDevice, filename);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception caught while loading a texture: " + ex.Message);
                            texture = null;
                        }

                        // we could successfully load the texture from the file, so add it to the dict
                        if (texture != null)
                        {
                            m_textures.Add(filename, texture);
                        }
                    }
                }
            }

            return texture;
        }

        // clear up all textures
        public void freeResources()
        {
            // The textures are disposed, then removed from the dictionary.
            foreach (Texture2D texture in m_textures.Values)
                texture.Dispose();
            m_textures.Clear();
        }        
    }
}
