/*
 * Skinned variant that uploads the skinning player's bone palette to every part's Bones parameter
 * instead of per-mesh World matrices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineObjects;

namespace solitaire
{
    class SkinnedModel : GameModel
    {
        public SkinnedModel(Model model, AnimationPlayer animator)
            : base(model, animator)
        {
        }

        protected override void UpdateShaderPos()
        {
            Matrix[] xforms = (animator as SkinnedAnimationPlayer).GetSkinTransforms();
            updateParameter(bonesParams, xforms);
        }

        /// <summary>
        /// Unlike the base Draw, meshes named with "!" are drawn too.
        /// </summary>
        public override void Draw()
        {
            setMeshPartEffects();
            foreach (ModelMesh mesh in model.Meshes)
            {
                mesh.Draw();
            }
        }
    }

}
