using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineObjects;

namespace solitaire
{
    /// <summary>
    /// Holds the board, cursors, sky and peg animator. Each frame it renders a shadow map and a
    /// reflection map before the final image.
    /// </summary>
    class Scene
    {
        /// <summary> represents the entire game state </summary>
        BoardState boardState;

        RenderTarget2D shadowRenderTarget, reflectionRenderTarget;

        /// <summary> sound manager for strike sounds </summary>
        AudioManager sounds;
        
        /// <summary> A texture representing the shadow map of the scene from the light's viewpoint, updated every time we draw the scene </summary>
        public Texture2D shadowMap, reflectionMap;

        /// <summary> Cube map containing scene reflection </summary>
        public TextureCube envMap;

        /// <summary> Current camera </summary>
        public ICamera camera;

        /// <summary> Matrix used to map position to light space for shadows </summary>
        public Matrix shadowViewProjection;

        /// <summary> Light entities to be cast onto the board </summary>
        public List<DirectionalLight> lights;

		/// <summary> Ambient light level </summary>
		public Vector3 ambientColour;

        /// <summary> The underside camera </summary>
        public ReflectedCamera reflectedCamera;

        /// <summary> The camera for the top of the board </summary>
        CompositeCamera mainCam;
        
		/// <summary> Saves us calculating these items every frame. We choose arbitrarily to use the centre peg to get this info. </summary>
        Matrix centrePegPos;
        /// <summary>
        /// Distance between neighbouring slots along the board's right and up axes, in the centre
        /// slot's local space.
        /// </summary>
        Vector3 pegOffsetRight, pegOffsetUp;
        Plane boardPlane;
        Matrix stageRotation;

		/// <summary> Prepared what we need as soon as we create a new board to save a lot of processor burden </summary>
        Position[] normalSlots, endSlots;
        /// <summary>
        /// slotInverse undoes the authored slot bone so the slot mesh can be redrawn anywhere.
        /// centreMovement is how far the board's centre bone has moved from its loaded pose.
        /// </summary>
        Matrix slotInverse, centreMovement;
        
		//////// GameModels ////////
		GameModel board, cursor, moveCursor, hintCursor, skyModel;

		/// <summary> Stores peg-related drawing code </summary>
		PegAnimator pegs;

		
		////// Particle //////
		Particles.ParticleSystem appearParticles;
		Particles.ParticleSystem disappearParticles;
		Particles.ParticleSystem winParticles;


        #region Initialization

        public Scene(int boardIndex, List<int> pegIndexes, BoardState boardState, CompositeCamera sharedCamera, GraphicsDevice gd, Loader loader, AudioManager sounds)
        {
            this.sounds = sounds;

            this.shadowRenderTarget = loader.shadowRenderTarget;
            this.reflectionRenderTarget = loader.reflectionRenderTarget;

            standardBlendState(gd.RenderState);
            gd.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            // Slot lists are fixed here, so the layout's hole set must not change without a new
            // Scene.
            this.normalSlots = new List<Position>(boardState.IterNonEndHoles()).ToArray();
            this.endSlots    = new List<Position>(boardState.IterEndHoles()).ToArray();

            /* Load models */
            this.board = loader.Board(boardIndex);
            this.skyModel = loader.Sky(boardIndex);
            (this.board as AnimatedModel).AddAnimator(loader.boardAnimator);
            this.board.StartAnimation("");

            this.cursor = loader.cursor;
            this.moveCursor = loader.moveCursor;
            this.hintCursor = loader.hintCursor;
            
            this.cursor.StartAnimation("");
            this.moveCursor.StartAnimation("");
            this.hintCursor.StartAnimation("");

            /* Read position info off of base board */
            this.centrePegPos = board.GetBoneWorldTransform("centre");

            this.pegOffsetRight = (Matrix.Invert(centrePegPos) * board.GetBoneWorldTransform("offset-right")).Translation;
            this.pegOffsetUp = (Matrix.Invert(centrePegPos) * board.GetBoneWorldTransform("offset-up")).Translation;

            this.slotInverse = Matrix.Invert(board.GetBoneWorldTransform("!slot"));
            this.stageRotation = Matrix.Identity;

            // Needs centrePegPos, so it must follow the bone reads above.
            updateGrid();

            /* Create the cameras */
            this.camera = this.mainCam = sharedCamera;
            this.reflectedCamera = new ReflectedCamera(this.camera);
            
            /* Load lights and shadow caster */
            loadLights(this.board);

            /** Particle systems **/
            this.appearParticles = loader.appearParticles;
            this.disappearParticles = loader.disappearParticles;
            this.winParticles = loader.winParticles;

			/** Peg Animator **/
			this.pegs = new PegAnimator(loader.Holes(),
				new PegAnimator.BoardPosTransform(boardPosTransform),
				boardState, sounds,
				appearParticles, disappearParticles, winParticles);

            /* Initialize effects before we go on */
            initTechnique();
            initEffects();
            // The first peg model's radius places the cube-map camera just above the centre slot.
            createEnvMap(gd, loader.PegPool(0)[0].CalcBoundingSphere().Radius);
            initEffects();

            /* Now we can set up the board and pegs */
            SetLayout(boardState, pegIndexes, loader);
        }

        private void initTechnique()
        {
            string technique = "ShadowedScene";

            this.board.SetTechnique(technique);
            this.cursor.SetTechnique(technique);
            this.moveCursor.SetTechnique(technique);
            this.hintCursor.SetTechnique(technique);
        }

        private void initEffects()
        {
            this.board.InitEffects(this);
            this.cursor.InitEffects(this);
            this.moveCursor.InitEffects(this);
            this.hintCursor.InitEffects(this);
        }

        public void SetLayout(BoardState boardState, List<int> pegIndeces, Loader loader)
        {
            this.boardState = boardState;

			this.pegs.Arrange(boardState, pegIndeces, loader);

            this.pegs.InitEffects(this);
        }

        private void standardBlendState(RenderState rs)
        {
            rs.SourceBlend = Blend.SourceAlpha;
            rs.DestinationBlend = Blend.InverseSourceAlpha;
            rs.BlendFunction = BlendFunction.Add;
        }

        private void loadLights(GameModel model)
        {
            // The "as" cast yields null on a wrong type; the two casts below throw
            // InvalidCastException instead.
            this.lights     = model.tagDict["directional-lights"] as List<DirectionalLight>;
            var shadowCaster= (ShadowCaster)model.tagDict["shadow-caster"];
            // Orthographic shadow volume, beamWidth square, between the caster's near and far
            // planes.
            this.shadowViewProjection = shadowCaster.view * Matrix.CreateOrthographic(shadowCaster.beamWidth, shadowCaster.beamWidth, shadowCaster.nearPlane, shadowCaster.farPlane);
            this.ambientColour = (Vector3)model.tagDict["ambient"];
        }

        /// <summary>Produce a cube map containing the scene reflection</summary>
        private void createEnvMap(GraphicsDevice gd, float pegRadius)
        {
            // Each face is 128x128 with one mip level.
            const int width = 128;
            var toMap = new RenderTargetCube(
                gd,
                width,
                1,
                gd.DisplayMode.Format,
                gd.PresentationParameters.MultiSampleType,
                gd.PresentationParameters.MultiSampleQuality);
            var prevCam = this.camera;
            // Board normal from the two slot axes.
            Vector3 edge = Vector3.Normalize (Vector3.Cross(pegOffsetRight, pegOffsetUp));
            // Draw reads this.camera, so the camera is swapped and restored at the end. With a
            // cube target Draw skips pegs, holes, cursors and animated slots.
            this.camera = new CubeMapCamera(centrePegPos.Translation + pegRadius * edge, mainCam.maxFarClip);

            var cmCam = camera as CubeMapCamera;
            cmCam.SetDirection(Vector3.UnitZ, -Vector3.UnitY);
            this.Draw(gd, toMap, CubeMapFace.NegativeZ);

            this.initEffects();
            cmCam.SetDirection(-Vector3.UnitZ, -Vector3.UnitY);
            this.Draw(gd, toMap, CubeMapFace.PositiveZ);

            cmCam.SetDirection(-Vector3.UnitX, -Vector3.UnitY);
            this.Draw(gd, toMap, CubeMapFace.PositiveX);

            cmCam.SetDirection(Vector3.UnitX, -Vector3.UnitY);
            this.Draw(gd, toMap, CubeMapFace.NegativeX);

            cmCam.SetDirection(-Vector3.UnitY, Vector3.UnitZ);
            this.Draw(gd, toMap, CubeMapFace.PositiveY);

            cmCam.SetDirection(Vector3.UnitY, -Vector3.UnitZ);
            this.Draw(gd, toMap, CubeMapFace.NegativeY);

            // Unbinds the cube target before reading its texture.
            gd.SetRenderTarget(0, null);
            this.envMap = toMap.GetTexture();

            this.camera = prevCam;
        }

        #endregion

        /// <summary>
        /// Move the grid in line with the board so that dependent positions are calculated correctly.
        /// </summary>
        private void updateGrid()
        {
            var boardCentrePos = this.board.GetBoneWorldTransform("centre");                
            // Plane through the centre bone spanned by its Right and Backward axes, used as the
            // mirror and clip plane.
            boardPlane = new Plane(boardCentrePos.Translation, boardCentrePos.Translation + boardCentrePos.Right, boardCentrePos.Translation + boardCentrePos.Backward);
            // Identity while the board's centre bone is still at its loaded pose.
            centreMovement = Matrix.Invert(centrePegPos) * boardCentrePos;
        }

        /// <summary>
        /// Slot offset, then stage rotation, then board movement. For example, (2,-1) offsets by
        /// 2*pegOffsetRight - pegOffsetUp.
        /// </summary>
        private Matrix boardPosTransform(Position pos)
            { return boardPosOffset(pos) * centreMovement; }

        /// <summary>
        /// A transformation matrix by which position is offset from the centre in board coordinatesj
        /// </summary>
        /// <param name="pos"> Board position of the peg </param>
        /// <returns>Transform mapping position to board coordinates</returns>
        private Matrix boardPosOffset(Position pos)
            { return Matrix.CreateTranslation((pegOffsetRight * pos.x) + (pegOffsetUp * pos.y)) * stageRotation; }

        #region StageRotation

        /// <summary> Set the matrix mapping board position onto the actual board for the given stage </summary>
        /// <param name="stage">  0 is the first stage, 1 the second, etc. </param>
        private void setStageRotation(int stage)
        {
            try
            {
                var prop = string.Format("transition-{0}-camera", stage);
                var cameraForward = mainCam.FinalViewDirection(prop);

                float yaw = 0;
                // Projects the stage camera's final direction onto the board axes, so the dominant
                // axis picks a quarter-turn yaw. Mostly along -up gives pi, and mostly along
                // +right gives -pi/2.
                float forwardInBoard = Vector3.Dot(cameraForward, pegOffsetUp);
                float rightInBoard = Vector3.Dot(cameraForward, pegOffsetRight);
                if (System.Math.Abs(forwardInBoard) > System.Math.Abs(rightInBoard))
                {
                    if (forwardInBoard <= 0)
                        { yaw = (float)System.Math.PI; }
                }
                else
                {
                    yaw = (rightInBoard <= 0 ? 1 : -1) * MathHelper.Pi / 2;
                }
                
                // If the stage has no camera animation the catch below leaves the previous
                // stageRotation in place.
                stageRotation = Matrix.CreateFromAxisAngle(centrePegPos.Down,  yaw);
            }
            catch (KeyNotFoundException) { }
            // we can ignore this one. camera isn't animated so no need to change anything
        }

        public void ResetStageRotation()
            { setStageRotation(0); }

        /// <summary>
        /// call this if the stage has already been reached and we only need to be in the final frame
        /// mostly useful for loading save games
        /// there are situations where the intro anim can be skipped and the camera would already be
        /// further around the y axis then needed. The position needs to be transformed accordingly
        /// </summary>
        /// <param name="stage"></param>
        public void SkipIntroAnim(int stage)
        {
            setStageRotation(stage);
            string cameraAnimProp = string.Format("transition-{0}-camera", stage);
            mainCam.GoToFinalFrame(cameraAnimProp);
        }

        /// <summary>
        /// Begin the transition from the last stage to the given stage
        /// </summary>
        public void StartTransitionAnim(int stage)
        {
            setStageRotation(stage);
            // Rotation is reset before the transition animation starts.
            mainCam.Rotation = Matrix.Identity;

            string cameraAnimProp = string.Format("transition-{0}-camera", stage);
            mainCam.StartAnimation(cameraAnimProp);
        }

        #endregion

        /// <summary> Create an animation </summary>
        public void StartMoveAnimation(BoardState.Move move, string animation, PegAnimator.MoveCallback callback)
        { pegs.StartMoveAnimation(move, animation, callback); }

        public void StartUndoAnimation(BoardState.Move move, string animation)
        { pegs.StartUndoAnimation(move, animation); }

        public void RefreshSelectionAnimation(Position currentSelection, Position oldSelection)
        { pegs.RefreshSelectionAnimation(currentSelection, oldSelection); }

        /// <summary> Make the pegs happy </summary>
        public void StartDancing()
        { pegs.StartDancing(); }

        public void SetActive(bool active)
            { pegs.IsActive = active; }


        /// <summary>
        /// Starts off the board, so the first update triggers a fade.
        /// </summary>
        private Position oldCursorPos = new Position(100,100);
        /// <summary>
        /// The hint cursor fades in over 500 ms after each selection change; with 250 ms left its
        /// alpha is 0.5.
        /// </summary>
        private TimeSpan cursorFadeDuration = new TimeSpan(0,0,0,0,500), cursorFadeTime = TimeSpan.Zero;

        /// <summary> Update the cursor and the cursor hints. </summary>
        private void updateCursor(GameTime gameTime)
        {
            /* check whether we need to fade in the cursor hints because the cursor has moved */
            if (boardState.Selection != oldCursorPos)
                { cursorFadeTime = cursorFadeDuration; oldCursorPos = boardState.Selection; }

            /* decrease timer */
            if (cursorFadeTime > TimeSpan.Zero) cursorFadeTime -= gameTime.ElapsedGameTime;
            else cursorFadeTime = TimeSpan.Zero;

            /* update the cursor hints using the timer */
            this.hintCursor.UpdateAlpha((float)(1 - (cursorFadeTime.TotalSeconds / cursorFadeDuration.TotalSeconds)));
            this.hintCursor.Update(gameTime);
            this._LOGTIME("Update cursor hints");

            /* update the main cursors */
            this.cursor.Update(gameTime);
            this._LOGTIME("Update cursor");
            this.moveCursor.Update(gameTime);
            this._LOGTIME("Update move c");
        }

        private void updateBoard(GameTime gameTime)
        {
            this.board.Update(gameTime);
            // The grid is refreshed after the board animates, so everything placed this frame
            // follows the current pose.
            this.updateGrid();
        }

        /// <summary> Update the animation, and the cursor selection </summary>
        public void Update(GameTime gameTime)
        {
            _LOGTIME("pre-update");

            updateBoard(gameTime);
            _LOGTIME("Update board");

            updateCursor(gameTime);
            _LOGTIME("Update cursor");

            // Pegs update after the board so their positions use the fresh grid.
            this.pegs.Update(gameTime);
            _LOGTIME("Update pegs");

            // update positions on the board
            this.cursor.SetPos(boardPosTransform(boardState.Selection));
            this.moveCursor.SetPos(boardPosTransform(boardState.Selection));
            this.hintCursor.SetPos(boardPosTransform(boardState.Selection));
            _LOGTIME("Update pos");

            updateParticles(gameTime);
            _LOGTIME("Update particles");
        }
        

		#region Drawing

        /// <summary> Draw the board and pegs </summary>
        public void Draw(GraphicsDevice gd)
        { Draw(gd, null, CubeMapFace.PositiveX); }

        /// <summary>
        /// Calls to these are removed unless LOGTIME is defined.
        /// </summary>
        [System.Diagnostics.Conditional("LOGTIME")]
        private void _LOGTIME(string name) { }

        [System.Diagnostics.Conditional("LOGTIME")]
        private void _PRINTTIMES() { }
        
        /// <summary> Calculates the reflection plane for the given viewer </summary>
        private Plane reflectionPlane(ICamera cam)
        {
            // A plane is carried into clip space by the inverse transpose of view*projection.
            // Shader-pipeline user clip planes are given in clip space.
            Vector4 reflectionPlane = new Vector4(boardPlane.Normal, boardPlane.D);
            Matrix inv = Matrix.Transpose(Matrix.Invert(cam.view * cam.projection));
            reflectionPlane = Vector4.Transform(reflectionPlane, inv);
            return new Plane(reflectionPlane);
        }

        /// <summary> Draw the scene from the light's reference frame, and create the shadow map. </summary>
        /// Also draw the reflection map in the same pass
        public void Draw(GraphicsDevice gd, RenderTargetCube target, CubeMapFace face)
        {
            // Cube-map faces get only sky, board, slots and particles.
            bool forCubeMap = target != null;

			// Draw Pegs (for shadow map) //

            this._LOGTIME("pre-draw");
            var renderState = gd.RenderState;
            gd.SetRenderTarget(0, shadowRenderTarget);
            // Depth is cleared to 0 and tested with Greater, so each shadow texel keeps the
            // largest depth. For cube-map faces the target is only cleared, so shadowMap is plain
            // white.
            gd.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 0.0f, 0);
            this._LOGTIME("clear1");

            if (!forCubeMap) {
                renderState.DepthBufferFunction = CompareFunction.Greater;
                this.pegs.SetTechnique("ShadowMap");
                this.pegs.UpdateEffectsForFrame(this);
                
                this.pegs.Draw();
                this._LOGTIME("pegs.Draw1");
                
				renderState.DepthBufferFunction = CompareFunction.LessEqual;
			}

            // draw the scene as seen by the reflected camera, for reflection map
            gd.SetRenderTarget(0, reflectionRenderTarget);
            gd.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
            this._LOGTIME("clear");

            // swap cameras on the scene
            var prevCam = this.camera; this.camera = this.reflectedCamera;
            // Mirror about this frame's board plane.
            reflectedCamera.mirrorPlane = this.boardPlane;

            renderState.CullMode = CullMode.CullClockwiseFace; // reverse backface culling due to inverted geometry when reflecting
            
            // enable custom clip plane cut the reflected geometry with the board
            gd.ClipPlanes[0].Plane = reflectionPlane(reflectedCamera);
            gd.ClipPlanes[0].IsEnabled = true;

            this._LOGTIME("prepare refl board");
            // Draw Sky for reflected image (if applicable)
            skyModel.UpdateEffectsForFrame(this);
            skyModel.Draw();
            this._LOGTIME("refl sky");

            // Draw the reflected board
            drawBoard(renderState, true, forCubeMap);
            this._LOGTIME("refl board");

			if (!forCubeMap) {
                // Draw everything else that should be reflected

				drawCursor(renderState);
                this._LOGTIME("refl cursor");

				// Pegs were switched to "ShadowMap" above and must be switched back before
				// drawing.
				this.pegs.SetTechnique("ShadowedScene");
                 this._LOGTIME("setTechnique2");
                this.pegs.UpdateEffectsForFrame(this);
                this._LOGTIME("prepare refl pegs");
				this.pegs.Draw();
                this._LOGTIME("refl pegs");
			}

            drawParticles(renderState);
            this._LOGTIME("refl particles");

            // disable clip plane and restore scene
            gd.ClipPlanes[0].IsEnabled = false;
            this.camera = prevCam;
            renderState.CullMode = CullMode.CullCounterClockwiseFace; // turn back on the usual backface culling
            this._LOGTIME("revert camera");
            
            // The render target must change before reading back the shadow and reflection
            // textures.
            if (target == null) gd.SetRenderTarget(0, null);
			else
				gd.SetRenderTarget(0, target, face);
            this.shadowMap = shadowRenderTarget.GetTexture();
			this.reflectionMap = reflectionRenderTarget.GetTexture();

			
			// Draw Scene (final) //

			// Clean up previous and then draw sky
			gd.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.White, 1.0f, 0);
            this.skyModel.UpdateEffectsForFrame(this);
            this.skyModel.Draw();
            this._LOGTIME("sky");


            if (!forCubeMap) {
                this.pegs.UpdateHoleEffectsForFrame(this);
                this._LOGTIME("update holes");
                // Holes go before the board because drawBoard masks the board with the stencil
                // DrawHoles writes.
                this.pegs.DrawHoles(gd.RenderState);
                this._LOGTIME("holes");
            }

			// Draw board (semi-transparent)
			drawBoard(renderState, false, forCubeMap);
            this._LOGTIME("board");

			if (!forCubeMap) {
				this.pegs.UpdateEffectsForFrame(this);

                renderState.AlphaBlendEnable = true;
				this.pegs.Draw();
                renderState.AlphaBlendEnable = false;
                this._LOGTIME("pegs");
            }

            this.drawParticles(renderState);
            this._LOGTIME("particles");

            if (!forCubeMap) {
                drawCursor(renderState);
                this._LOGTIME("cursor");
            }
		}

        private void drawCursor(RenderState rs)
        {
            rs.AlphaBlendEnable = true;
            // Shown while the player can act or while any jump is still running.
            if ((pegs.IsActive && boardState.CanMove()) || pegs.Busy())
            {
                if (boardState.CanSelectionMove())
                {
                    hintCursor.UpdateEffectsForFrame(this);
                    // One hint mesh per direction the selection can move in.
                    foreach (var direction in GameState.moveDirections)
                    {
                        if (boardState.IsValidMoveAway(direction.dx, direction.dy))
                            hintCursor.DrawMesh(direction.animation);
                    }

                    moveCursor.UpdateEffectsForFrame(this);
                    moveCursor.Draw();
                }
                else
                {
                    cursor.UpdateEffectsForFrame(this);
                    cursor.Draw();
                }
            }
            rs.AlphaBlendEnable = false;
        }

        /// <summary> Draw board, putting slots at the right place </summary>
        private void drawBoard(RenderState rs, bool forReflection, bool forEnvMap)
        {
            // for alpha, test that than blend
            rs.AlphaBlendEnable = true;
            // Alpha test discards pixels with alpha up to 128 of 255, lowered to 64 for slots
            // below.
            rs.AlphaTestEnable = true;
            rs.AlphaFunction = CompareFunction.Greater;
            rs.ReferenceAlpha = 128;

            this.board.UpdateEffectsForFrame(this);

            // draw parts of the board that aren't slots
            if (forReflection)
            { board.DrawExcept("board"); }
            else
            {
                // Draw slot mesh at slot positions on CSG board mesh
                rs.StencilEnable = true;
                // The board mesh is drawn only where the stencil is 0, leaving hole pixels
                // uncovered.
                rs.StencilFunction = CompareFunction.Equal;
                rs.StencilPass = StencilOperation.Keep;
                rs.ReferenceStencil = 0;
                this.board.DrawMesh("board");

                rs.ReferenceAlpha = 64;
                drawSlots(forEnvMap);
                rs.StencilEnable = false;

                // Animated slots follow hole models, which are not drawn into the env map.
                if (!forEnvMap) drawAnimatedSlots();
                    
                this.board.DrawExcept("board");
            }

            rs.AlphaTestEnable = false;
            rs.AlphaBlendEnable = false;
        }

        private void drawSlots(bool forEnvMap)
        {
            // Slot mesh turned -90 degrees about X. xform is identity while the slot bone is at
            // its loaded pose.
            var slotRot = Matrix.CreateRotationX(-0.5f * MathHelper.Pi);
            var xform = this.slotInverse * this.board.GetBoneWorldTransform("!slot");

            // move the slot to where the hole should be and draw
            foreach (var pos in normalSlots) { board.DrawMeshAt(slotRot * boardPosOffset(pos) * xform, "!slot"); }


            // End slots are left out of the env map.
            if (!forEnvMap) { 
                foreach (var pos in endSlots)    { board.DrawMeshAt(slotRot * boardPosOffset(pos) * xform, "!end-slot"); }
            }
        }

        /// <summary> Draw slots for the board holes with time left </summary>
        private void drawAnimatedSlots()
        {
            // render model for each peg
            foreach (var kv in pegs.Holes) {
                GameModel pegModel = kv.Value;
                Matrix boardLift = pegModel.GetBoneWorldTransform("!placeholder-slot");
                // Only the first end hole gets the end-slot mesh, so at least one end hole must
                // exist while any hole is animating.
                bool isEndSlot = kv.Key == endSlots[0];
                board.DrawMeshAt(boardLift, isEndSlot ? "!end-slot" : "!slot");
            }
        }

        /// <summary> Update particle systems </summary>
        private void updateParticles(GameTime gameTime)
		{
			this.appearParticles.Update(gameTime);
			this.disappearParticles.Update(gameTime);
			this.winParticles.Update(gameTime);
		}

        /// <summary> Draw particle systems </summary>
        private void drawParticles(RenderState rs)
		{
			this.appearParticles.SetCamera(camera.view, camera.projection);
			this.disappearParticles.SetCamera(camera.view, camera.projection);
			this.winParticles.SetCamera(camera.view, camera.projection);

			this.appearParticles.Draw();
			this.disappearParticles.Draw();
			this.winParticles.Draw();

			// Particle drawing changes render state, so it is restored for whatever draws next.
			Particles.ParticleSystem.RestoreRenderStates(rs);
		}
        #endregion
    }
}
