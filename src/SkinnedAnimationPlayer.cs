using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PipelineObjects;

namespace solitaire
{
    /// <summary>
    /// Turns keyframes into one skinning matrix per bone. Each bone's local transform is composed
    /// through the hierarchy into world space, then multiplied by the inverse bind pose.
    /// </summary>
    public class SkinnedAnimationPlayer : AnimationPlayer
    {
        private Matrix[] boneTransforms;        // local transform of each bone
        private Matrix[] worldTransforms;       // worldspace transform of each bone
        private Matrix[] skinTransforms;        // skinning transform which maps vertices from bind pose space to world space
        private Matrix[] inverseBindPose;

        private SkinningData skinningDataValue; // animation source

        public SkinnedAnimationPlayer(SkinningData skinningData)
            : base(skinningData)
        {
            skinningDataValue = skinningData;
            // inverseBindPose is sized from its own count, but UpdateSkinTransforms indexes it by
            // bone up to the bindPose count. The two counts must match.
            boneTransforms = new Matrix[skinningData.bindPose.Count];
            worldTransforms = new Matrix[skinningData.bindPose.Count];
            skinTransforms = new Matrix[skinningData.bindPose.Count];
            inverseBindPose = new Matrix[skinningData.inverseBindPose.Count];

            if (skinningDataValue != null)
            {
                // Bones that never receive a keyframe keep their bind-pose local transform.
                skinningDataValue.bindPose.CopyTo(boneTransforms, 0);
                // NB: can directly use (inverse) bind pose as rest pose because Skinned Mesh animations have no pivot bone.
                skinningDataValue.inverseBindPose.CopyTo(inverseBindPose, 0);
            }
        }

        protected override void OnUpdateRootTransform(ref Matrix rootTransform)
        {
            // Only bone 0 gets the root transform. Every other bone inherits it through its parent
            // in UpdateWorldTransforms.
            Matrix.Multiply(ref boneTransforms[0], ref rootTransform, out worldTransforms[0]);
        }

        protected override void OnUpdateBone(Keyframe keyframe)
        {
            // keyframe.bone must be below the bindPose count.
            boneTransforms[keyframe.bone] = keyframe.transform;
        }

        protected override void OnUpdatedFrame()
        {
            // World transforms must be current before skin transforms, because the skin step reads
            // worldTransforms.
            UpdateWorldTransforms();
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Starts at bone 1 because bone 0's world transform is written only by
        /// OnUpdateRootTransform.
        /// </summary>
        public void UpdateWorldTransforms()
        {
            // ASSERT: parent bones are always ordered before their child bones in the hierarchy.
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                int parentBone = skinningDataValue.skeletonHierarchy[bone];

                Matrix.Multiply(ref boneTransforms[bone], ref worldTransforms[parentBone], out worldTransforms[bone]);
            }
        }

        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                Matrix.Multiply(ref inverseBindPose[bone], ref worldTransforms[bone], out skinTransforms[bone]);
            }
        }

        /// <summary>
        /// Returns the live array, which is overwritten on every updated frame.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
