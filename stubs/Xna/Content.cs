// A stand-in for the XNA Framework's content pipeline: models are read from Wavefront .obj files
// (lines "v x y z" and "f a b c") and effects need only their .fx file to exist.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        internal ContentManager() { }

        /// <summary>Resolved against the folder of the program.</summary>
        public string RootDirectory { get; set; } = "";

        /// <summary>Loads Model from &lt;asset&gt;.obj and Effect from &lt;asset&gt;.fx; '\' and '/' both separate folders.</summary>
        public T Load<T>(string assetName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory,
                assetName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
            string extension = typeof(T) == typeof(Model) ? ".obj" : typeof(T) == typeof(Effect) ? ".fx" : null;
            if (extension == null || !File.Exists(path + extension))
                throw new ContentLoadException("Cannot load " + typeof(T).Name + " asset '" + assetName + "' from " + path + extension);
            if (extension == ".fx")
                return (T)(object)new Effect();
            return (T)(object)loadModel(path + extension);
        }

        /// <summary>
        /// One bone, one mesh with one part, and Tag["Vertices"] holding three Vector3 a triangle,
        /// the layout that the picking code reads.
        /// </summary>
        private static Model loadModel(string filename)
        {
            List<Vector3> positions = new List<Vector3>();
            List<Vector3> triangleVertices = new List<Vector3>();
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "v")
                    positions.Add(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture),
                                              float.Parse(words[2], CultureInfo.InvariantCulture),
                                              float.Parse(words[3], CultureInfo.InvariantCulture)));
                else if (words.Length == 4 && words[0] == "f")
                    for (int i = 1; i < 4; i++)
                        triangleVertices.Add(positions[int.Parse(words[i], CultureInfo.InvariantCulture) - 1]);
            }

            Model model = new Model();
            ModelBone bone = new ModelBone { Index = 0 };
            model.Bones.Add(bone);
            ModelMesh mesh = new ModelMesh { ParentBone = bone };
            mesh.MeshParts.Add(new ModelMeshPart());
            model.Meshes.Add(mesh);
            model.Tag = new Dictionary<string, object> { { "Vertices", triangleVertices.ToArray() } };
            return model;
        }
    }
}
