using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace solitaire
{
    /// <summary> Adds a transform to the bones of an animated model </summary>
    interface IAnimator
    {
        /// <summary>
        /// The returned matrix is the transform added to this bone.
        /// </summary>
        Matrix GetTransform(ModelBone bone);
    }
}
