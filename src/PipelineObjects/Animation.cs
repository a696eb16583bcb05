using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PipelineObjects
{
    /// <summary> A bone transform at a time of a clip. </summary>
    public class Keyframe
    {
        public int bone;
        public TimeSpan time;
        public Matrix transform;
    }

    /// <summary> Keyframes sorted by time, for numBones bones. </summary>
    public class AnimationClip
    {
        public TimeSpan duration;
        public int numBones;
        public List<Keyframe> keyframes = new List<Keyframe>();
    }

    /// <summary> Anything that carries named animation clips. </summary>
    public interface AnimationClipHolder
    {
        Dictionary<string, AnimationClip> AnimationClips { get; }
    }

    /// <summary> Clips of a model animated bone by bone. </summary>
    public class AnimationData : AnimationClipHolder
    {
        public Dictionary<string, AnimationClip> animationClips;

        public AnimationData(Dictionary<string, AnimationClip> animationClips)
        {
            this.animationClips = animationClips;
        }

        Dictionary<string, AnimationClip> AnimationClipHolder.AnimationClips { get { return animationClips; } }
    }

    /// <summary> Clips and skeleton of a skinned model. </summary>
    public class SkinningData : AnimationClipHolder
    {
        public Dictionary<string, AnimationClip> animationClips = new Dictionary<string, AnimationClip>();
        public List<Matrix> bindPose = new List<Matrix>();
        public List<Matrix> inverseBindPose = new List<Matrix>();
        public List<int> skeletonHierarchy = new List<int>();

        Dictionary<string, AnimationClip> AnimationClipHolder.AnimationClips { get { return animationClips; } }
    }
}
