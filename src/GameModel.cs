/*
 * Wraps a loaded Model with per-instance cloned effects and a world matrix, and routes scene,
 * camera and animation state into shader parameters. Create inspects the model's tag data to pick
 * a plain, bone-animated or skinned variant. The constructor clones each mesh part's effect and
 * records its named parameters in lists that the update methods write to. Callers set scene-wide
 * resources with InitEffects, push camera state each frame, and call Update to advance any
 * animator and refresh world or bone matrices. Every draw method first puts the cloned effects
 * back onto the mesh parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineObjects;

namespace solitaire
{
    class GameModel
    {
        protected Matrix worldPos;
        public readonly Model model;
        protected AnimationPlayer animator;

        protected struct Parameter
        {
            public ModelMesh mesh;
            public ModelMeshPart part;
            public EffectParameter parameter;
            public Parameter(ModelMesh mesh, ModelMeshPart part, EffectParameter parameter)
            {
                this.mesh = mesh;
                this.part = part;
                this.parameter = parameter;
            }
        }

        /// <summary>
        /// Each list gets one entry per mesh part, in mesh-then-part order, pointing at that part's
        /// cloned effect parameter.
        /// </summary>
        private List<Parameter> viewParams = new List<Parameter>();
        private List<Parameter> projParams = new List<Parameter>();
        private List<Parameter> cameraParams = new List<Parameter>();
        private List<Parameter> reflViewParams = new List<Parameter>();
        private List<Parameter> worldParams = new List<Parameter>();
        private List<Parameter> cursorColourParams = new List<Parameter>();
        private List<Parameter> alphaParams = new List<Parameter>();
        protected List<Parameter> bonesParams = new List<Parameter>();
        /// <summary>
        /// Cloned effects in the same mesh-then-part order; setMeshPartEffects relies on this order
        /// to reassign them.
        /// </summary>
        private List<Effect> clonedEffects = new List<Effect>();
        /// <summary>
        /// Only the first three scene lights have parameter names here, so InitEffects sets at most
        /// three.
        /// </summary>
        private static string[] dirParams = new string[]{"LightDirection0", "LightDirection1", "LightDirection2"};
        private static string[] colParams = new string[]{"LightColor0", "LightColor1", "LightColor2"};


        /// <summary>
        /// Chooses the subclass by the runtime type of the tag's "animation" entry: AnimationData
        /// gives an AnimatedModel, SkinningData a SkinnedModel, and anything else or a
        /// non-dictionary tag gives a plain model with no animator. A dictionary tag is expected to
        /// hold that key, since the indexer is used directly.
        /// </summary>
        public static GameModel Create(Model model)
        {
            Dictionary<String, Object> md = getTagData(model);
            if (md != null && md["animation"] is AnimationData)
            {
                return new AnimatedModel(model, new SimpleAnimationPlayer(md["animation"] as AnimationData));
            }
            else if (md != null && md["animation"] is SkinningData)
            {
                return new SkinnedModel(model, new SkinnedAnimationPlayer(md["animation"] as SkinningData));
            }
            else
            {
                return new GameModel(model, null);
            }
        }

		static Dictionary<String, Object> getTagData(Model model)
		{
			return model.Tag as Dictionary<String, Object>;
		}

        /// <summary>
        /// The animator is stored before storeParameters and SetPos run, because SetPos calls the
        /// virtual UpdateShaderPos, and subclass overrides reached from it read the animator.
        /// </summary>
        public GameModel(Model model, AnimationPlayer animator)
        {
            this.worldPos = Matrix.Identity;
            this.model = model;
            this.animator = animator;

            //update parameter lists
            storeParameters();
            // Runs after storeParameters so the world parameters it writes already exist.
            SetPos(this.worldPos);
        }

        /// <summary>
        /// Acts only when both runtime types match. It assigns this model's tag entry and clip set
        /// from the other model's, then SetPos refreshes the animator keys at the current position.
        /// </summary>
        public void UseAnimationsFrom(GameModel other)
        {
            if (this.GetType() == other.GetType())
            {
                getTagData(this.model)["animation"] = getTagData(other.model)["animation"];
                this.animator.animations = other.animator.animations;
                SetPos(this.worldPos);
            }
        }

        void storeParameters()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                // These mesh names get the shader's IsBoard flag set to true; effects without that
                // parameter are passed over by the catch.
                bool isBoard = (mesh.Name == "board" || mesh.Name == "!slot" || mesh.Name == "!end-slot" || mesh.Name == "hole");
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Effects are cloned so that values set through this instance stay separate
                    // from other instances built on the same Model.
                    Effect e = meshPart.Effect.Clone(meshPart.Effect.GraphicsDevice);
                    clonedEffects.Add(e);
                    viewParams.Add(new Parameter(mesh, meshPart, e.Parameters["View"]));
                    projParams.Add(new Parameter(mesh, meshPart, e.Parameters["Projection"]));
                    cameraParams.Add(new Parameter(mesh, meshPart, e.Parameters["CameraPosition"]));
                    reflViewParams.Add(new Parameter(mesh, meshPart, e.Parameters["ReflectionViewProjection"]));
                    worldParams.Add(new Parameter(mesh, meshPart, e.Parameters["World"]));
                    bonesParams.Add(new Parameter(mesh, meshPart, e.Parameters["Bones"]));
                    alphaParams.Add(new Parameter(mesh, meshPart, e.Parameters["Alpha"]));
                    try
                    {
                        e.Parameters["IsBoard"].SetValue(isBoard);
                    }
                    catch (NullReferenceException) { }
                    try
                    {
                        cursorColourParams.Add(new Parameter(mesh, meshPart, e.Parameters["CursorColor"]));
                    }
                    catch (NullReferenceException) { }
                }
            }
        }

        /// <summary>
        /// Mesh part effects belong to the Model, so each draw first reassigns this instance's
        /// clones, walking meshes and parts in the same order as storeParameters so that index i
        /// matches.
        /// </summary>
        protected void setMeshPartEffects()
        {
            int i = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = clonedEffects[i++];
                }
            }
        }

        private void updateParameter(List<Parameter> ps, float value)
        {
            foreach (Parameter p in ps)
            {
                p.parameter.SetValue(value);
            }
        }

        private void updateParameter(List<Parameter> ps, Matrix value)
        {
            foreach (Parameter p in ps)
            {
                p.parameter.SetValue(value);
            }
        }

        private void updateParameter(List<Parameter> ps, Vector3 value)
        {
            foreach (Parameter p in ps)
            {
                p.parameter.SetValue(value);
            }
        }

        protected void updateParameter(List<Parameter> ps, Matrix[] value)
        {
            foreach (Parameter p in ps)
            {
                p.parameter.SetValue(value);
            }
        }

        /// <summary>
        /// Sets per-scene resources on every cloned effect; with fewer than three lights the
        /// remaining light parameters keep their previous values, and extra lights are ignored.
        /// </summary>
        public void InitEffects(Scene scene)
        {
            foreach (Effect effect in clonedEffects)
            {
                effect.Parameters["ShadowViewProjection"].SetValue(scene.shadowViewProjection);
                effect.Parameters["ShadowMap"].SetValue(scene.shadowMap);
                effect.Parameters["EnvMap"].SetValue(scene.envMap);
                effect.Parameters["ReflectionMap"].SetValue(scene.reflectionMap);
                for (int i = 0; i < Math.Min(3, scene.lights.Count); i++)
                {
                    effect.Parameters[dirParams[i]].SetValue(scene.lights[i].direction);
                    effect.Parameters[colParams[i]].SetValue(scene.lights[i].colour);
                }
                effect.Parameters["AmbientColor"].SetValue(scene.ambientColour);
            }
        }

        public virtual void UpdateEffectsForFrame(Scene scene)
        {
            updateParameter(viewParams, scene.camera.view);
            updateParameter(projParams, scene.camera.projection);
            updateParameter(cameraParams, scene.camera.position);
            // The reflection parameter takes the combined view and projection of the mirrored
            // camera.
            updateParameter(reflViewParams, scene.reflectedCamera.view * scene.reflectedCamera.projection);
        }

        public void UpdateCursorColourParameter(Vector3 cursorColour)
        {
            updateParameter(cursorColourParams, cursorColour);
        }

        public void UpdateAlpha(float alpha)
        {
            updateParameter(alphaParams, alpha);
        }

        public void SetTechnique(string technique)
        {
            foreach (Effect e in clonedEffects)
            {
                e.CurrentTechnique = e.Techniques[technique];
            }
        }

        /// <summary>
        /// SetPos re-keys any animator and rewrites the shader world matrices at once; SetPosOnly
        /// just stores the matrix, which reaches the animator and shaders on the next Update.
        /// </summary>
        public void SetPos(Matrix pos)
        {
            this.worldPos = pos;
            if (animator != null)
            {
                animator.UpdateKeys(this.worldPos);
            }
            UpdateShaderPos();
        }
        public void SetPosOnly(Matrix pos)
        {
			this.worldPos = pos;
        }

        public Matrix GetPos()
        {
            return worldPos;
        }

        /// <summary>
        /// Requires a model created with an animator.
        /// </summary>
        public void SetAnimationSpeed(double speedFactor)
        {
            animator.SetSpeed(speedFactor);
        }

        public void SetAnimationProgress(double progress)
        {
            animator.SetProgress(progress, this.worldPos);
        }

        public bool StartAnimation(string animationName)
        {
            return StartAnimation(animationName, null);
        }
        public bool StartAnimation(string animationName, AnimationPlayer.Callback callback)
        {
            AnimationClip clip = GetAnimationClip(animationName);
            return StartAnimation(clip, callback);
        }
        public AnimationClip GetAnimationClip(string name)
        {
            AnimationClip clip = null;
            if (animator != null) animator.animations.TryGetValue(name, out clip);
            return clip;
        }
        /// <summary>
        /// With an animator the clip starts and a zero-time update poses the model immediately;
        /// without one the callback runs at once so callers waiting on completion still continue.
        /// The result only reports whether a clip was found.
        /// </summary>
        public bool StartAnimation(AnimationClip clip, AnimationPlayer.Callback callback)
        {
            if (animator != null)
            {
                animator.StartClip(clip, callback);
                animator.Update(TimeSpan.Zero, true, this.worldPos);
            }
            else if (callback != null)
            {
                callback();
            }
            return clip != null;
        }
        public void StopAnimation()
        {
            if (animator != null)
            {
                animator.Stop();
            }
        }

        public void Update(GameTime gameTime)
        {
            if (animator != null)
            {
                animator.Update(gameTime.ElapsedGameTime, true, this.worldPos);
            }
            UpdateShaderPos();
        }

        /// <summary>
        /// World for each part is the mesh's bone-chain transform followed by the instance world
        /// matrix; e.g. a mesh on a bone directly under the root gets bone times root times world.
        /// </summary>
        protected virtual void UpdateShaderPos()
        {
            foreach (Parameter p in worldParams)
            {
                p.parameter.SetValue(getBoneTransform(p.mesh.ParentBone) * this.worldPos);
            }
        }

        public Dictionary<string, Object> tagDict { get { return getTagData(this.model); } }

        public virtual void DrawMesh(string meshName)
        {
            ModelMesh m;
            if (model.Meshes.TryGetValue(meshName, out m))
            {
                setMeshPartEffects();
                m.Draw();
            }
        }

        /// <summary>
        /// Meshes whose names start with "!" are skipped here; DrawMesh and DrawMeshAt can still
        /// draw them by name.
        /// </summary>
        public virtual void Draw()
        {
            setMeshPartEffects();
            foreach (ModelMesh mesh in model.Meshes)
            {
                if (!mesh.Name.StartsWith("!"))
                {
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// World for the named mesh's parts is replaced by offset alone, without bone or instance
        /// transforms, and stays so until the next UpdateShaderPos.
        /// </summary>
        public virtual void DrawMeshAt(Matrix offset, string meshName)
        {
            ModelMesh m;
            if (model.Meshes.TryGetValue(meshName, out m))
            {
                setMeshPartEffects();
                foreach (Parameter p in worldParams)
                {
                    if (m == p.mesh)
                    {
                        p.parameter.SetValue(offset);
                    }
                }
                m.Draw();
            }
        }
        public virtual void DrawExcept(string meshName)
        {
            setMeshPartEffects();
            foreach (ModelMesh m in model.Meshes)
            {
                if (!m.Name.StartsWith("!") && m.Name != meshName)
                {
                    m.Draw();
                }
            }
        }

        /// <summary>
        /// Multiplies the bone's own transform and then each ancestor's up to the root, giving the
        /// bone's absolute transform in model space under XNA's row-vector order.
        /// </summary>
        protected virtual Matrix getBoneTransform(ModelBone b)
        {
            Matrix result = Matrix.Identity;
            while (b != null)
            {
                result *= b.Transform;
                b = b.Parent;
            }
            return result;
        }

        public Matrix GetBoneWorldTransform(string boneName)
        {
            return getBoneTransform(model.Bones[boneName]) * this.worldPos;
        }

        /// <summary>
        /// Starts from the first mesh's sphere, so the model needs at least one mesh, then merges
        /// in each further mesh's sphere.
        /// </summary>
        public BoundingSphere CalcBoundingSphere()
        {
            BoundingSphere result = model.Meshes[0].BoundingSphere;
            for (int i = 1; i < model.Meshes.Count; i++)
            {
                result = BoundingSphere.CreateMerged(result, model.Meshes[i].BoundingSphere);
            }
            return result;
        }
    }
}
