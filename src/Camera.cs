/*
 * Supplies cameras that expose a view matrix, a projection matrix and a position through the
 * ICamera base. AnimatedCamera moves a Camera record from a SimpleAnimationPlayer, taking bone 0
 * as the eye and bone 1 as the look-at point, and plays either one clip or a shuffled, repeating
 * list of clips. MobileCamera moves its Camera directly by orbiting, dollying, turning and
 * zooming. ReflectedCamera mirrors another camera across a plane, and CubeMapCamera gives a fixed
 * square 90-degree view. CompositeCamera forwards every query to either its AnimatedCamera or a
 * MobileCamera built from that camera's first Camera record, switching between them on Toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PipelineObjects;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace solitaire
{
    abstract class ICamera
    {
        public abstract Matrix view { get; }
        public abstract Matrix projection { get; }
        public abstract Vector3 position { get; }
    }

    class AnimatedCamera : ICamera
    {
        /// <summary>
        /// Applied to both animated bone translations in Update, so the whole camera path can be
        /// turned around the origin.
        /// </summary>
        Matrix rotation = Matrix.Identity;

        public Camera c;
        Dictionary<string, Camera> cameras;
        float aspectRatio;

        SimpleAnimationPlayer animator;
        bool isPlaying;

        public AnimatedCamera(Dictionary<string, Camera> cameras, float aspectRatio, AnimationData animation)
        {
            this.cameras = cameras;
            // The first dictionary entry is the starting camera, so the dictionary must not be
            // empty.
            this.c = cameras.First().Value;
            this.aspectRatio = aspectRatio;
            this.animator = new SimpleAnimationPlayer(animation);
        }

        public override Matrix view
        {
            get { return Matrix.CreateLookAt(c.position, c.target, c.up); }
        }

        public override Matrix projection
        {
            get
            { 
                // The field of view is converted to radians and divided by the aspect ratio before
                // use: 60 degrees at aspect 1.6 gives about 0.654 radians. Near and far planes are
                // raised to at least 1.
                return Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(c.fovDegrees) / aspectRatio, aspectRatio,
                    Math.Max(1, c.nearPlane), Math.Max(1, c.farPlane));
            }
        }

        public override Vector3 position
        {
            get { return c.position; }
        }

        List<string> guiCamSequence = new List<string>(5);
        /// <summary>
        /// A new GameTime has zero elapsed time, so Update re-applies the new rotation to the
        /// current pose without advancing the clip.
        /// </summary>
        public Matrix Rotation
        {
            set { rotation = value; Update(new GameTime()); }
        }

        /// <summary>
        /// Succeeds only if the animator has a clip with this name and the dictionary has a camera
        /// with the same name. Only then does playback begin.
        /// </summary>
        public bool StartAnimation(string animationName)
        {
            StopAnimation();
            if (animator != null)
            {
                bool ok = animator.StartClip(animationName, stopAtEnd);
                ok &= cameras.TryGetValue(animationName, out c);
                if (ok)
                {
                    isPlaying = true;
                    Update(new GameTime());
                }
                return ok;
            }
            isPlaying = false;
            return false;
        }

        /// <summary>
        /// Passed to the animator as the end-of-clip callback. It snaps the camera to the clip's
        /// last keyframe translations.
        /// </summary>
        private void stopAtEnd()
        {
            StopAnimation();
            GetFinalPositions(animator.CurrentClip, out c.position, out c.target);
        }

        int animSequenceIndex;
        string[] guiCamsUnsorted;
        Random random = new Random();
        Action animSequenceCallback = null;

        /// <summary>
        /// Chains itself as the clip's end callback, so each finished clip starts the next one. The
        /// callback runs before each clip starts. The index wraps: with 4 names, index 3 is
        /// followed by (3 + 1) % 4 = 0.
        /// </summary>
        private void startNextInSequence()
        {
            if (animator != null)
            {
                string name = guiCamSequence[animSequenceIndex];
                if (animator.HasClip(name))
                {
                    cameras.TryGetValue(name, out c);
                    if (animSequenceCallback != null) animSequenceCallback();
                    animator.StartClip(name, startNextInSequence);
                    isPlaying = true;
                    Update(new GameTime());
                }
                else
                {
                    // If there are animations, but the next one doesn't exist, randomise the current set again.
                    if (guiCamSequence.Count > 0)
                        StartAnimSequence(guiCamsUnsorted, animSequenceCallback);
                }
                animSequenceIndex = (animSequenceIndex + 1) % guiCamSequence.Count;
            }
            else
            {
                isPlaying = false;
            }
        }

        /// <summary>
        /// Performs (end - start) random pair swaps within the range [start, end); end is
        /// exclusive, as in Random.Next.
        /// </summary>
        void shuffleSequence(int start, int end)
        {
            for (int i = 0, max = end - start; i < max; ++i)
            {
                int A = random.Next(start, end);
                int B = random.Next(start, end);
                string tmp = guiCamSequence[A];
                guiCamSequence[A] = guiCamSequence[B];
                guiCamSequence[B] = tmp;
            }
        }
        /// <summary>
        /// The first shuffle mixes only the first three names, and the second leaves index 0 alone.
        /// The first clip played is therefore always one of the first three in animList, and the
        /// rest follow in random order.
        /// </summary>
        public void StartAnimSequence(string[] animList, Action callback)
        {
            StopAnimation();
            guiCamsUnsorted = animList;
            guiCamSequence.Clear();
            guiCamSequence.AddRange(animList);
            animSequenceIndex = 0;
            shuffleSequence(0, Math.Min(3, guiCamSequence.Count));
            shuffleSequence(1, guiCamSequence.Count);
            animSequenceCallback = callback;
            startNextInSequence();
        }

        public void StopAnimation()
        {
            if (animator != null) animator.Stop();
            isPlaying = false;
        }

        public void Update(GameTime gameTime)
        {
            if (animator != null)
            {
                // The animator advances even when nothing is playing. The camera is only written
                // while isPlaying is true.
                animator.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
                if (isPlaying)
                {
                    // Bone 0 drives the eye position and bone 1 the target. Each is turned by the
                    // Rotation matrix.
                    c.position = Vector3.Transform(animator.CurrentTransform(0).Translation, rotation);
                    c.target = Vector3.Transform(animator.CurrentTransform(1).Translation, rotation);
                }
            }
        }

        public void GetFinalPositions(string animationName, out Vector3 cameraPos, out Vector3 targetPos)
        {
            AnimationClip c = animator.Clips[animationName];
            GetFinalPositions(c, out cameraPos, out targetPos);
        }
        /// <summary>
        /// Scans keyframes from the end so the last entry for each bone wins, and stops once both
        /// are found. If a bone has no keyframe, its default is kept: UnitY for the camera and Zero
        /// for the target.
        /// </summary>
        public void GetFinalPositions(AnimationClip clip, out Vector3 cameraPos, out Vector3 targetPos)
        {
            cameraPos = Vector3.UnitY;
            targetPos = Vector3.Zero;

            bool cameraSet = false, targetSet = false;

            for (int i = clip.keyframes.Count - 1; i >= 0; --i)
            {
                Keyframe kfr = clip.keyframes[i];
                if (kfr.bone == 0 && !cameraSet)
                {
                    cameraPos = kfr.transform.Translation;
                    cameraSet = true;
                }
                if (kfr.bone == 1 && !targetSet)
                {
                    targetPos = kfr.transform.Translation;
                    targetSet = true;
                }
                if (cameraSet && targetSet)
                {
                    break;
                }
            }
        }

        public Vector3 FinalViewDirection(string animationName)
        {
            Vector3 pos, target;
            GetFinalPositions(animationName, out pos, out target);
            return Vector3.Normalize(target - pos);
        }

        /// <summary>
        /// A name missing from the clips throws KeyNotFoundException, which is swallowed here,
        /// leaving the camera stopped where it was.
        /// </summary>
        public void GoToFinalFrame(string animationName)
        {
            StopAnimation();
            try
            {
                cameras.TryGetValue(animationName, out c);
                GetFinalPositions(animationName, out c.position, out c.target);
            }
            catch (KeyNotFoundException) { }
        }
    }

    class MobileCamera : ICamera
    {
        Camera c;
        float aspectRatio;

        public MobileCamera(Camera c, float aspectRatio)
        {
            this.c = c;
            this.aspectRatio = aspectRatio;
        }

        public override Matrix view
        {
            get { return Matrix.CreateLookAt(c.position, c.target, c.up); }
        }

        public override Matrix projection
        {
            get
            {
                return Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(c.fovDegrees) / aspectRatio, aspectRatio,
                    Math.Max(1, c.nearPlane), Math.Max(1, c.farPlane));
            }
        }

        public override Vector3 position
        {
            get { return c.position; }
        }

        /// <summary>
        /// Orbits the eye around the target about the up axis. The distance to the target does not
        /// change.
        /// </summary>
        public void SwingRight(float degrees)
        {
            c.position =
                c.target
                + Vector3.Transform(c.position - c.target, Matrix.CreateFromAxisAngle(c.up, MathHelper.ToRadians(degrees)));
        }

        public void SwingUp(float degrees)
        {
            const double vEpsilon = 0.01;
            // The sign of degrees picks which pole is tested. The orbit is skipped once the eye
            // direction is within the 0.01 dot-product margin of that pole, which keeps it from
            // passing over the top.
            if (Vector3.Dot(c.up, Vector3.Normalize(degrees * (c.position - c.target))) < 1 - vEpsilon)
            {
                // The right axis is perpendicular to both up and the viewing direction, so turning
                // about it tilts the eye vertically around the target.
                Vector3 right = Vector3.Normalize(Vector3.Cross(c.up, c.target - c.position));

                c.position =
                    c.target
                    + Vector3.Transform(c.position - c.target, Matrix.CreateFromAxisAngle(right, MathHelper.ToRadians(degrees)));
            }
        }

        /// <summary>
        /// Returns percent of the eye-to-target vector: 25 gives a quarter of the way toward the
        /// target. Negative values point away from it.
        /// </summary>
        Vector3 dollyDisplacement(float percent)
        {
            percent /= 100;
            Vector3 diff = c.target - c.position;
            Vector3 displacement = diff * percent;
            return displacement;
        }
        /// <summary>
        /// Scales the near plane by the change in distance and keeps the near-to-far depth. With
        /// distance 10, near 2 and far 102, a 50 percent dolly gives distance 5, near 1 and far
        /// 101.
        /// </summary>
        public void DollyPercent(float percent)
        {
            Vector3 displacement = dollyDisplacement(percent);
            float before_dist = (c.target - c.position).Length();
            c.position += displacement;
            float after_dist = (c.target - c.position).Length();
            float frustLen = c.farPlane - c.nearPlane;
            c.nearPlane = c.nearPlane / before_dist * after_dist;
            c.farPlane = c.nearPlane + frustLen;
        }

        /// <summary>
        /// Pivots the target around the eye: first horizontally about up, then vertically about the
        /// right axis, which is recomputed from the new look direction.
        /// </summary>
        public void MoveTarget(float hdegrees, float vdegrees)
        {
            c.target =
                c.position + Vector3.Transform(c.target - c.position, Matrix.CreateFromAxisAngle(c.up, MathHelper.ToRadians(hdegrees)));

            c.target =
                c.position + Vector3.Transform(c.target - c.position, Matrix.CreateFromAxisAngle(Vector3.Normalize(Vector3.Cross(c.up, c.target - c.position)), MathHelper.ToRadians(vdegrees)));
        }
        
        /// <summary>
        /// Moves the eye and target together, so the view direction and distance stay the same.
        /// </summary>
        public void MoveForward(float percent)
        {
            Vector3 displacement = dollyDisplacement(percent);
            c.target += displacement;
            c.position += displacement;
        }

        public void AdjustFov(float multiplier)
        {
            // Zooming is clamped to the range 10 to 160 degrees: 100 times 2 gives 160.
            c.fovDegrees = Math.Max(10, Math.Min(160, c.fovDegrees * multiplier));
        }
    }

    class ReflectedCamera : ICamera
    {
        ICamera camera;
        
        /// <summary>
        /// Must be set before use. It is used both for the view matrix and for the mirrored
        /// position.
        /// </summary>
        public Plane mirrorPlane;

        public ReflectedCamera(ICamera camera)
        {
            this.camera = camera;
        }

        public void SetCamera(ICamera camera)
        {
            this.camera = camera;
        }

        private Vector3 mirror(Vector3 pos)
        {
            // Subtracts twice the component along the normal given by DotNormal. With unit normal
            // (0,1,0), (3,5,2) becomes (3,-5,2).
            return pos - 2 * mirrorPlane.Normal * mirrorPlane.DotNormal(pos);
        }

        public override Matrix view
        {
            get
            {
                // World points are reflected first and then passed through the wrapped camera's
                // view.
                return Matrix.CreateReflection(mirrorPlane) * camera.view;
            }
        }

        public override Matrix projection
        {
            get { return camera.projection; }
        }

        public override Vector3 position
        {
            get { return mirror(camera.position); }
        }
    }

    /// <summary>
    /// The 90-degree field of view with aspect 1 makes each view one face of a cube. The near plane
    /// is fixed at 0.1.
    /// </summary>
    class CubeMapCamera : ICamera
    {
        private Vector3 pos, target, up;
        private float farClip;

        public CubeMapCamera(Vector3 position, float farClip)
        {
            pos = position;
            this.farClip = farClip;
        }

        /// <summary>
        /// Must be called before view is read, since target and up are otherwise zero vectors.
        /// </summary>
        public void SetDirection(Vector3 direction, Vector3 up)
        {
            target = pos + direction;
            this.up = up;
        }

        public override Matrix view
        {
            get { return Matrix.CreateLookAt(position, target, up); }
        }

        public override Matrix projection
        {
            get { return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 0.1f, farClip); }
        }

        public override Vector3 position
        {
            get { return pos; }
        }
    }

    class CompositeCamera : ICamera
    {
        public override Matrix view
        {
            get { return activeCamera.view; }
        }

        public override Matrix projection
        {
            get { return activeCamera.projection; }
        }

        public override Vector3 position
        {
            get { return activeCamera.position; }
        }

        public AnimatedCamera mainCam;
        private MobileCamera debugCam;

        private ICamera activeCamera;

        /// <summary>
        /// Largest farPlane among all supplied cameras, starting from 0.
        /// </summary>
        public readonly float maxFarClip;

        public CompositeCamera(Dictionary<string, Camera> cameras, float aspectRatio, AnimationData animation)
        {
            mainCam = new AnimatedCamera(cameras, aspectRatio, animation);

            foreach (Camera cam in cameras.Values)
            {
                if (cam.farPlane > maxFarClip) maxFarClip = cam.farPlane;
            }

            Camera c = mainCam.c;
            // The debug camera starts out looking at the origin.
            c.target = Vector3.Zero;
            
            debugCam = new MobileCamera(c, aspectRatio);
            activeCamera = mainCam;
        }

        public Matrix Rotation
        {
            set { mainCam.Rotation = value; }
        }
        public bool StartAnimation(string animationName)
        {
            return mainCam.StartAnimation(animationName);
        }
        public Vector3 FinalViewDirection(string animationName) { return mainCam.FinalViewDirection(animationName); }
        public void GoToFinalFrame(string animationName) { mainCam.GoToFinalFrame(animationName); }

        public void StartAnimSequence(string[] animList, Action callback) { mainCam.StartAnimSequence(animList, callback); }
        public void StopAnimation() { mainCam.StopAnimation(); }

        public void Toggle()
        {
            // Any active camera other than mainCam switches back to mainCam.
            activeCamera = (activeCamera != mainCam) ? mainCam : debugCam;
        }
        public bool IsDebugCam()
        {
            return (activeCamera == debugCam);
        }

        public void Update(GameTime gameTime)
        {
            // Only the animated camera is advanced. The debug camera moves only through its own
            // methods.
            mainCam.Update(gameTime);
        }
    }
}
