/*
 * Plays one keyframed animation clip at a time, moving a time cursor forward and passing each
 * keyframe it reaches to overridable hooks. Update either advances by elapsed time, scaled by the
 * per-player and static global speed and wrapped at the clip's end, or seeks to an absolute time;
 * SetProgress seeks by a fraction from 0 to 1. currentTimeValue and currentKeyframe together form
 * the cursor that UpdateKeys walks forward, and moving backwards resets the index so keyframes are
 * applied again. An optional callback fires when a clip wraps or when another clip replaces one
 * still playing. SimpleAnimationPlayer keeps the latest transform for each bone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using PipelineObjects;

namespace solitaire
{
    public class AnimationPlayer
    {
        // Information about the currently playing animation.
        AnimationClip currentClip;
        TimeSpan currentTimeValue;
        int currentKeyframe;
        bool playing;

        public delegate void Callback();
        Callback endOfAnimCallback;

        public Dictionary<string, AnimationClip> animations;
        
        public AnimationClip CurrentClip {
            get
            {
                return currentClip;
            }
        }
        double speedFactor = 1.0;

        /// <summary>
        /// Protected, so players are only created through subclasses such as SimpleAnimationPlayer.
        /// </summary>
        protected AnimationPlayer(AnimationClipHolder animData)
        {
            if (animData == null) {
                throw new ArgumentNullException("skinningData");
            }

            this.animations = animData.AnimationClips;
        }

        public Dictionary<string, AnimationClip> Clips { get { return animations; } }

        /// <summary>
        /// Guards against reentry: a callback that calls StartClip while this clip is playing would
        /// otherwise fire that same callback again from inside itself.
        /// </summary>
        bool inCallback = false;
        void doCallback() {
            if (!inCallback && endOfAnimCallback != null) {
                inCallback = true;
                endOfAnimCallback();
                inCallback = false;
            }
        }

        public bool HasClip(string clipName)
        {
            return animations.ContainsKey(clipName);
        }

        /// <summary>
        /// An unknown name leaves newClip null, so the other overload runs the callback at once and
        /// returns false.
        /// </summary>
        public bool StartClip(string clipName, Callback callback)
        {
            AnimationClip newClip = null;
            animations.TryGetValue(clipName, out newClip);
            return StartClip(newClip, callback);
        }

        /// <summary>
        /// Starts decoding the specified animation clip.
        /// </summary>
        public bool StartClip(AnimationClip newClip, Callback callback)
        {
            if (newClip != null) {
                // Finish the current clip
                if (playing) {
                    // The outgoing clip's callback runs before the new clip and its callback
                    // replace it.
                    doCallback();
                }
                
                // Start a new one
                currentClip = newClip;
                endOfAnimCallback = callback;
                currentTimeValue = TimeSpan.Zero;
                currentKeyframe = 0;
                playing = true;
                // Each new clip starts at normal speed, so any speed change has to be made after
                // StartClip.
                SetSpeed(1.0);
            } else if (callback != null) {
                callback();
            }
            return newClip != null;
        }

        public void Stop()
        {
            playing = false;
            // With playing false and the callback cleared, a later StartClip does not fire the old
            // callback.
            endOfAnimCallback = null;
        }
        
        /// <summary>
        /// Static, so it scales every player at once; the effective rate is speedFactor times this
        /// value.
        /// </summary>
        public static double globalSpeedFactor = 1.0;

        public void SetSpeed (double speedFactor)
        {
            this.speedFactor = speedFactor;
        }
        
        public void SetProgress (double progress, Matrix rootTransform)
        {
            if (currentClip != null) {
                progress = Math.Max(0, Math.Min(progress, 1));
                // Scaling by Ticks - 1 keeps the result below duration, which Update would reject:
                // for a 1000-tick clip, progress 1 gives tick 999. Passing false makes this an
                // absolute seek with no speed scaling, no wrap and no callback.
                TimeSpan time = new TimeSpan((long)(progress * (currentClip.duration.Ticks - 1)));
                Update(time, false, rootTransform);
            }
        }
        
        public void Update(TimeSpan time, bool relativeToCurrentTime,
                           Matrix rootTransform)
        {
            bool reachedEndOfClip = false;

            if (currentClip != null) {
                if (playing && relativeToCurrentTime) {
                    // Example: a 100-tick clip at tick 90 with 30 elapsed ticks at speed 1 reaches
                    // 120, the loop below wraps it to 20, and the end callback fires.
                    time = new TimeSpan((long)(time.Ticks * speedFactor * globalSpeedFactor));
                    time += currentTimeValue;

                    // If we reached the end, loop back to the start.
                    if (time >= currentClip.duration) {
                        // A zero-length clip skips the loop, because subtracting zero would never
                        // bring time below duration; time is forced to zero just below.
                        if (currentClip.duration > TimeSpan.Zero) {
                            for (; time >= currentClip.duration; time -= currentClip.duration) {
                                // nada
                            }
                        }
                        reachedEndOfClip = true;
                    }
                }

                if (currentClip.duration == TimeSpan.Zero) {
                    time = TimeSpan.Zero;
                } else if ((time < TimeSpan.Zero) || (time >= currentClip.duration)) {
                    // Absolute times must lie in [0, duration); only relative updates are wrapped
                    // into that range.
                    throw new ArgumentOutOfRangeException("time");
                }

                if (time <= currentTimeValue) {
                    // When time did not move forward, as after a wrap or a backward seek, the scan
                    // restarts at the first keyframe so every keyframe up to the new time is
                    // applied again.
                    currentKeyframe = 0;
                }

                currentTimeValue = time;

                UpdateKeys(rootTransform);
            }

            if (reachedEndOfClip) {
                // Runs after UpdateKeys so the end pose is applied first; playing stays true, so
                // the clip keeps looping and this fires on every wrap until another clip is
                // started or Stop is called.
                doCallback();
            }
        }
        
        /// <summary>
        /// Helper used to update the currentKeyframe to match
        /// the currentTimeValue.
        /// </summary>
        public void UpdateKeys(Matrix rootTransform)
        {
            AnimationClip clip = currentClip;

            if (clip != null) {
                // Read keyframe matrices.
                List<Keyframe> keyframes = clip.keyframes;

                // Keyframes are read in list order and the walk stops at the first one later than
                // the cursor, so the list has to be sorted by time; only keyframes not applied
                // since the last reset are visited.
                while (currentKeyframe < keyframes.Count) {
                    Keyframe keyframe = keyframes[currentKeyframe];

                    // Stop when we've read up to the current time position.
                    if (keyframe.time > currentTimeValue) {
                        break;
                    }
                    OnUpdateBone(keyframe);
                    
                    currentKeyframe++;
                }
                // The hooks run in a fixed order: one OnUpdateBone per keyframe reached, then the
                // root transform, then OnUpdatedFrame once per call.
                OnUpdateRootTransform(ref rootTransform);
                OnUpdatedFrame();
            }
        }

        protected virtual void OnUpdateRootTransform(ref Matrix rootTransform)
        {
        }

        protected virtual void OnUpdateBone(Keyframe keyframe)
        {
        }
        
        protected virtual void OnUpdatedFrame()
        {
        }
    }
    
    public class SimpleAnimationPlayer : AnimationPlayer
    {
        Matrix[] boneTransforms;
        int maxBones;

        public SimpleAnimationPlayer(AnimationData animationData) : base (animationData)
        {
            foreach (var clip in ((AnimationClipHolder)animationData).AnimationClips.Values) 
            {
                if (clip.numBones > maxBones) {
                    maxBones = clip.numBones;
                }
            }
            // Sized to the largest bone count of any clip so one array serves whichever clip
            // plays; a bone with no keyframe this frame keeps its previous transform.
            boneTransforms = new Matrix[maxBones];
        }
        

        protected override void OnUpdateBone(Keyframe keyframe)
        {
            boneTransforms[keyframe.bone] = keyframe.transform;
        }
        
        /// <summary>
        /// Gets the current transform of the given bone, relative to its parent bone.
        /// </summary>
        public Matrix CurrentTransform(int boneIndex)
        {
            return boneTransforms[boneIndex];
        }
    }
}
