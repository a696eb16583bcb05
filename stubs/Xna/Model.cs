// Stand-in for XNA Framework 3.1: models, as the content files describe them: bones (a name, a parent
// index and a transform), meshes (a name, a bone, a bounding sphere and a number of parts, each with its
// own effect) and a tag. Meshes draw nothing.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Microsoft.Xna.Framework.Graphics
{
    public class ModelBone
    {
        [JsonProperty] public string Name { get; private set; }
        [JsonProperty] public Matrix Transform { get; private set; }
        [JsonProperty("parent")] internal int parentIndex = -1;

        public int Index { get; internal set; }
        public ModelBone Parent { get; internal set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        [JsonProperty] public string Name { get; private set; }
        [JsonProperty] public BoundingSphere BoundingSphere { get; private set; }
        [JsonProperty("bone")] internal int boneIndex;
        [JsonProperty("parts")] internal int partCount = 1;

        public ModelBone ParentBone { get; internal set; }
        public List<ModelMeshPart> MeshParts { get; internal set; }

        /// <summary>
        /// Draws nothing in this stub, unlike XNA, where Draw renders each of the mesh's parts with
        /// its effect.
        /// </summary>
        public void Draw()
        {
        }
    }

    public class ModelBoneCollection : List<ModelBone>
    {
        public ModelBone this[string name]
        {
            get { return this.First(bone => bone.Name == name); }
        }
    }

    public class ModelMeshCollection : List<ModelMesh>
    {
        public bool TryGetValue(string name, out ModelMesh mesh)
        {
            mesh = this.FirstOrDefault(m => m.Name == name);
            return mesh != null;
        }
    }

    public class Model
    {
        [JsonProperty] public ModelBoneCollection Bones { get; private set; }
        [JsonProperty] public ModelMeshCollection Meshes { get; private set; }
        public object Tag { get; set; }

        [OnDeserialized]
        void joinParts(StreamingContext context)
        {
            Bones = Bones ?? new ModelBoneCollection();
            Meshes = Meshes ?? new ModelMeshCollection();
            for (int i = 0; i < Bones.Count; i++) {
                Bones[i].Index = i;
                Bones[i].Parent = (Bones[i].parentIndex >= 0) ? Bones[Bones[i].parentIndex] : null;
            }
            foreach (ModelMesh mesh in Meshes) {
                mesh.ParentBone = Bones[mesh.boneIndex];
                mesh.MeshParts = new List<ModelMeshPart>();
                for (int i = 0; i < mesh.partCount; i++) {
                    // Each part gets a new, default Effect in this stub, unlike XNA, where a
                    // part's effect is loaded with the model's content.
                    mesh.MeshParts.Add(new ModelMeshPart { Effect = new Effect() });
                }
            }
        }
    }
}
