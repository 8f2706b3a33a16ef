/*
 * Serializable snapshot of one box's translation, scale, rotation and texture path. Scene writes
 * lists of these with XmlSerializer and builds Box objects from them on load.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BoxEdit3D
{
    public class XMLBox
    {
        public Vector3 translation {
            get { return m_translation; }
            set { m_translation = value; }
        }
        public Vector3 scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
        public Quaternion rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }
        public string texturePath
        {
            get { return m_texturePath; }
            set { m_texturePath = value; }
        }

        /// <summary>
        /// Defaults describe an untransformed box with an empty texture path. A deserialized
        /// element that omits a value keeps its default.
        /// </summary>
        private Vector3 m_translation = Vector3.Zero;
        private Vector3 m_scale = Vector3.One;
        private Quaternion m_rotation = Quaternion.Identity;
        private string m_texturePath = "";
    }
}
