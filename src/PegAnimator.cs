/*
 * Keeps the models that show pegs and holes on the board and animates them as moves and undos
 * happen. Models come from two stacks used as pools, deadPegs and deadHoles; live ones sit in
 * dictionaries keyed by board position: pegs for pegs in play, busyPegs for pegs mid-jump,
 * dyingPegs for taken pegs still fading, and holes for holes playing an effect. Animation
 * completion callbacks move models between these collections, return them to the pools and chain
 * the next idle animation. Update re-places every model through boardPosTransform and then
 * advances it, and the Draw and effect methods forward to the models in the same collections.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace solitaire
{
    internal class PegAnimator
    {
        BoardState boardState;
        AudioManager sounds;
        Random random = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// Keys are compared with Position.Comparer.
        /// </summary>
        Dictionary<Position, GameModel> pegs = new Dictionary<Position, GameModel>(new Position.Comparer());
        Dictionary<Position, GameModel> dyingPegs = new Dictionary<Position, GameModel>(new Position.Comparer());
        /// <summary>
        /// Holds each peg whose jump animation hasn't finished; Busy and the selection refresh
        /// consult it.
        /// </summary>
        Dictionary<Position, GameModel> busyPegs = new Dictionary<Position, GameModel>(new Position.Comparer());
        Dictionary<Position, GameModel> holes = new Dictionary<Position, GameModel>(new Position.Comparer());
        public Dictionary<Position, GameModel> Holes { get { return holes; } }
        Stack<GameModel> deadPegs;
        Stack<GameModel> deadHoles;
        public delegate Matrix BoardPosTransform(Position pos);
        BoardPosTransform boardPosTransform;
        Particles.ParticleSystem appearParticles;
        Particles.ParticleSystem disappearParticles;
        Particles.ParticleSystem winParticles;
        /// <summary>
        /// Reusable array for updateModelDict, sized from Loader.maxHoles.
        /// </summary>
        GameModel[] modelsForIteration;


        public PegAnimator(List<GameModel> holes, BoardPosTransform boardPosTransform, BoardState boardState, AudioManager sounds,
            Particles.ParticleSystem appearParticles, Particles.ParticleSystem disappearParticles, Particles.ParticleSystem winParticles)
        {
            this.boardPosTransform = boardPosTransform;
            this.boardState = boardState;
            this.sounds = sounds;
            this.appearParticles = appearParticles;
            this.disappearParticles = disappearParticles;
            this.winParticles = winParticles;
            modelsForIteration = new GameModel[Loader.maxHoles];
            // Every hole model starts in the pool; one is taken out only while a hole effect
            // plays.
            deadHoles = new Stack<GameModel>(holes);
            deadPegs = new Stack<GameModel>(Loader.maxPegs);
        }

        public void Arrange(BoardState boardState, List<int> pegIndexes, Loader loader)
        {
            this.boardState = boardState;
            // re-collect all models for hole and peg pools
            foreach (GameModel hole in holes.Values) {
                 deadHoles.Push(hole);
            }
            pegs.Clear();
            dyingPegs.Clear();
            busyPegs.Clear();
            deadPegs.Clear();
            // Each pool slot takes its peg type round-robin from pegIndexes and the model at index
            // pegIdx of that type's pool: with pegIndexes {3, 5}, slots 0, 1 and 2 take model 0 of
            // type 3, model 1 of type 5 and model 2 of type 3.
            for (int pegIdx = 0; pegIdx < Loader.maxPegs; pegIdx++) {
                deadPegs.Push(loader.PegPool(pegIndexes[pegIdx%pegIndexes.Count])[pegIdx]);
            }
            // The idle clip is read from the model on top of the stack, and that same clip object
            // is started on every peg below.
            var idleClip = deadPegs.Peek().GetAnimationClip("idle");
            foreach (KeyValuePair<Position, bool> kv in boardState.board) {
                if (kv.Value) {
                    // Each occupied square gets a peg with no highlight and an idle clip whose
                    // speed lands in [0.75, 1.25) and whose start point is random, so the pegs
                    // don't move in step.
                    GameModel peg = addIdlePeg(kv.Key, true);
                    peg.UpdateCursorColourParameter(Vector3.Zero);
                    // Start the animation
                    peg.StartAnimation(idleClip, 
                        () => {
                            selectIdleAnim(peg, "idle");
                        });
                    // Disperse the starting animation time for the peg
                    peg.SetAnimationSpeed(1.0 + (random.NextDouble() - 0.5) / 2);
                    peg.SetAnimationProgress(random.NextDouble());
                }
            }
        }

        bool isActive;
        public bool IsActive {
            get { return isActive; }
            set {
                isActive = value;
                if (isActive) {
                    // Passing an old position that differs from the selection forces the current
                    // selection's animation to start; the old position only gets an idle restart
                    // if a peg sits there.
                    RefreshSelectionAnimation(boardState.Selection, new Position(100,100));
                }
            }
        }

        bool pegIsSelected(GameModel peg) {
            GameModel selected;
            return isActive && pegs.TryGetValue(boardState.Selection, out selected) && peg == selected;
        }

        void selectIdleAnim(GameModel peg, string lastAnim)
        {
            // Any randomised speed is reset first. Victory, defeat, ready and stuck clips are
            // started with no callback, so the idle chain ends with them.
            peg.SetAnimationSpeed(1.0);
            // Only start a ready animation if the peg *can* move (avoid animation updates while player is idle)
            if (!boardState.CanMove()) {
                // no moves left
                bool hasSucceeded = peg.StartAnimation(boardState.Suceeded() ? "victory" : "defeat");
                if (!hasSucceeded) {
                    peg.StartAnimation("idle");
                }
            } else if (pegIsSelected(peg)) {
                bool hasReady = startSelectionAnim(peg);
                if (!hasReady) {
                    peg.StartAnimation("idle");
                }
            } else {
                // select a new idle animation
                string anim = "idle";
                if (lastAnim == "idle") { // to prevent two different idle animations in a row
                    // After an idle clip, the next is fidget 1 time in 50, blink 2 in 50 and idle
                    // otherwise; after fidget or blink, anim stays idle, so two non-idle clips
                    // never follow each other.
                    switch (random.Next(50)) {
                        case 0: anim = "fidget"; break;
                        case 1:
                        case 2: anim = "blink"; break;
                        default: anim = "idle"; break;
                    }
                }
                // Idle after idle starts nothing new; a clip is only started when it differs from
                // the last one.
                if (anim != lastAnim) { 
                    peg.StartAnimation(anim,
                        () => {
                            selectIdleAnim(peg, anim);
                        }
                    );
                    // Only idle gets a randomised speed.
                    if (anim == "idle") {
                        peg.SetAnimationSpeed(1.0 + (random.NextDouble() - 0.5) / 2);
                    }
                }
            }
        }

        void startIdleAnim(GameModel peg)
        {
            peg.UpdateCursorColourParameter(Vector3.Zero);
            // An empty lastAnim always differs from the chosen clip, so the peg goes straight into
            // idle, or into its selection or end-of-game clip.
            selectIdleAnim(peg, "");
            peg.SetAnimationProgress(random.NextDouble());            
        }

        GameModel illuminatePeg(GameModel peg, bool canMove)
        {
            // Lime if the selected peg can move, red otherwise, at 30 percent strength.
            peg.UpdateCursorColourParameter((canMove ? Color.Lime : Color.Red).ToVector3() * 0.3f);
            return peg;
        }

        bool startSelectionAnim(GameModel peg)
        {
            illuminatePeg(peg, boardState.CanSelectionMove());
            // Returns false when the model has no clip of that name, so the caller can fall back
            // to idle.
            return peg.StartAnimation(boardState.CanSelectionMove() ? "ready" : "stuck");
        }

        GameModel addIdlePeg(Position pos, bool isBoardInit)
        {
            // Stack.Pop throws if the pool is empty, and Dictionary.Add throws if a peg already
            // occupies pos.
            GameModel peg = deadPegs.Pop();
            peg.SetPos(boardPosTransform(pos));
            pegs.Add(pos, peg);
            return peg;
        }

        GameModel startHole(Position holePos)
        {
            GameModel hole;
            // A hole already at this position is reused and its running effect stopped, so a
            // position never holds two hole models.
            if (holes.ContainsKey(holePos)) {
                hole = holes[holePos];
                hole.StopAnimation();
            } else {
                hole = deadHoles.Pop();
                holes[holePos] = hole;
            }
            hole.SetPos(boardPosTransform(holePos));
            // When the effect ends, the hole stops, goes back to the pool and leaves the
            // dictionary.
            hole.StartAnimation("", () => {
                hole.StopAnimation(); deadHoles.Push(hole); holes.Remove(holePos);
            }
            ); //HACK
            return hole;
        }

        GameModel movePeg(Position oldPos, Position newPos)
        {
            GameModel peg = pegs[oldPos];
            // The same model is re-keyed from its old square to the new one.
            pegs.Remove(oldPos);
            pegs.Add(newPos, peg);
            peg.SetPos(boardPosTransform(newPos));
            return peg;
        }

        void emitParticles(Particles.ParticleSystem particleSystem, GameModel hole)
        {
            // Particles start at the hole's "emitter" bone with zero velocity.
            Vector3 pos = hole.GetBoneWorldTransform("emitter").Translation;
            for (int count=0;count<30;++count)
                particleSystem.AddParticle(pos, Vector3.Zero);   
        }

        void emitWinParticles()
        {
            // 300 particles at the board's (0,0) square, raised 20 units on Z.
            Vector3 pos = boardPosTransform(new Position(0, 0)).Translation;
            pos.Z += 20f;
            for (int count=0;count<300;++count)
                winParticles.AddParticle(pos, Vector3.Zero);   
        }

        public delegate void MoveCallback (bool allDone);
        /// <summary>
        /// A sweep longer than one jump plays the continue sound instead of the start sound; then a
        /// hole effect starts on the taken square, the jumper moves to the end square and the taken
        /// peg begins to disappear.
        /// </summary>
        public void StartMoveAnimation(BoardState.Move move, string animation, MoveCallback callback)
        {
            // play move sound
            if (boardState.CurrentSweepLength > 1) {
                sounds.LevelContinueMove();
            } else {
                sounds.LevelStartMove();
            }
            GameModel hole = startHole(move.taken);
            emitParticles(disappearParticles, hole);
            // The jumping peg
            GameModel jumpingPeg = movePeg(move.start, move.end);
            busyPegs[move.end] = jumpingPeg;
            jumpingPeg.StartAnimation(animation, () => {
                busyPegs.Remove(move.end);
                startIdleAnim(jumpingPeg);
                sounds.LevelEndMove();
                // allDone is true only when no other peg is still jumping.
                callback (busyPegs.Count == 0); //HACK: can only assume this move is the last move (but actually it is!)
                if (boardState.Suceeded()) {
                    emitWinParticles();
                }
            }
            ); //HACK
            jumpingPeg.UpdateCursorColourParameter(Vector3.Zero);
            // The jumped peg
            GameModel takenPeg = pegs[move.taken];
            // The taken peg goes back onto the pool at once, while dyingPegs keeps it updated and
            // drawn until "disappear" ends.
            dyingPegs[move.taken] = takenPeg;
            deadPegs.Push(takenPeg);
            pegs.Remove(move.taken);
            // check for special animation 
            takenPeg.StartAnimation("disappear", 
                () => {
                    takenPeg.StopAnimation();
                    dyingPegs.Remove(move.taken);
                }
            );
            sounds.LevelPegDisappear();
        }

        public void StartUndoAnimation(BoardState.Move move, string animation)
        {
            sounds.LevelUndoMove();
            // The un-jumped peg
            GameModel peg = addIdlePeg (move.taken, false);
            peg.StartAnimation("appear", () => { startIdleAnim (peg); });
            GameModel hole = startHole(move.taken);
            emitParticles(appearParticles, hole);
            sounds.LevelPegAppear();
            // The jumping peg 
            GameModel jumpingPeg = movePeg(move.end, move.start);
            busyPegs[move.start] = jumpingPeg;
            jumpingPeg.StartAnimation(animation, () => {
                sounds.LevelEndMove();
                busyPegs.Remove(move.start);
                startIdleAnim(jumpingPeg);
            }
            ); //HACK
            jumpingPeg.UpdateCursorColourParameter(Vector3.Zero);
        }

        public void RefreshSelectionAnimation(Position currentSelection, Position oldSelection)
        {
            // An unchanged position restarts nothing.
            if (currentSelection != oldSelection) {
                GameModel peg;
                // A busy peg keeps its jump animation; otherwise the old peg drops back to idle.
                if (!busyPegs.ContainsKey(oldSelection) 
                    && pegs.TryGetValue(oldSelection, out peg)) {
                    startIdleAnim(peg);
                }
                // The new peg gets its ready or stuck clip only if it isn't busy and pegIsSelected
                // holds, which also requires IsActive.
                if (!busyPegs.ContainsKey(currentSelection) 
                    && pegs.TryGetValue(currentSelection, out peg)
                    && (pegIsSelected(peg))) {
                    startSelectionAnim(peg);
                    if (boardState.CanSelectionMove()) {
                        sounds.LevelPegReady();
                    }
                }
            }
        }

        public void StartDancing()
        {
            foreach (var peg in pegs.Values) {
                peg.StartAnimation("dance");
            }
        }

        void updateModelDict(Dictionary<Position, GameModel> models, GameTime gameTime) 
        {
            // Copying into the array first lets completion callbacks fired during Update add or
            // remove dictionary entries without disturbing an enumeration; the array is reused
            // every frame.
            models.Values.CopyTo(modelsForIteration, 0); // to fix enumerator bug
            for (int idx=0; idx<models.Count; idx++) {
                modelsForIteration[idx].Update(gameTime);
            }
        }

        void updatePositions(Dictionary<Position, GameModel> models)
        {
            foreach (var pair in models) {
                // Re-placing every model each frame keeps it on its square when
                // boardPosTransform's result changes.
                pair.Value.SetPosOnly(boardPosTransform(pair.Key));
            }
        }

        public void Update(GameTime gameTime) 
        {
            // Positions are set for every collection before any animation advances.
            updatePositions(pegs);
            updatePositions(dyingPegs);
            updatePositions(holes);
            updateModelDict(pegs, gameTime);
            updateModelDict(dyingPegs, gameTime);
            updateModelDict(holes, gameTime);
        }

        public void Draw()
        {
            // Holes are not drawn here; DrawHoles handles them.
            foreach (var kv in pegs) {
                kv.Value.Draw();
            }
            foreach (var kv in dyingPegs) {
                kv.Value.Draw();
            }
        }
        /// <summary>
        /// this is big and nasty
        /// draw the holes with a weird trick, in order to make them appear opaque, unpunchable, and unscrambleable
        /// </summary>
        /// <param name="rs"></param>
        public void DrawHoles(RenderState rs) {
            // First pass: holes are drawn normally and every covered pixel sets the stencil to 1.
            rs.StencilEnable = true;
            rs.StencilFunction = CompareFunction.Always;
            rs.StencilPass = StencilOperation.Replace;
            rs.ReferenceStencil = 1;
            foreach (var kv in holes) {
                kv.Value.Draw();
            }
            rs.ReferenceStencil = 0; // draw the back faces of all the holes, writing 0 to the stencil buffer only
            rs.CullMode = CullMode.CullClockwiseFace; // invert winding and cull back faces
            rs.ColorWriteChannels = ColorWriteChannels.None; // draw backs only, but don't touch the frame buffer.
            rs.DepthBufferWriteEnable = false; // don't write to the depth-buffer yet
            foreach (var kv in holes) {
                kv.Value.Draw();
            }
            // Pixels where a back face passed the depth test were set back to 0. The state set
            // here is fixed, not the state before the call: stencil off, full colour and depth
            // writes, counter-clockwise culling.
            rs.DepthBufferWriteEnable = true;
            rs.ColorWriteChannels = ColorWriteChannels.All;  // reset to normal
            rs.CullMode = CullMode.CullCounterClockwiseFace;
            rs.StencilEnable = false;
        }

        public bool Busy() 
        {
            // True while any jump, forward or undo, is unfinished.
            return busyPegs.Count > 0;
        }

        public void InitEffects(Scene scene)
        {
            foreach (var kv in pegs) {
                kv.Value.InitEffects(scene);
            }
            foreach (var kv in dyingPegs) {
                kv.Value.InitEffects(scene);
            }
            // Pooled models are prepared too, so a peg or hole taken from a pool later already has
            // its effects set.
            foreach (var kv in deadPegs) {
                kv.InitEffects(scene);
            }
            foreach (var kv in deadHoles) {
                kv.InitEffects(scene);
            }
        }

        public void UpdateEffectsForFrame(Scene scene)
        {
            foreach (var kv in pegs) {
                kv.Value.UpdateEffectsForFrame(scene);
            }
            foreach (var kv in dyingPegs) {
                kv.Value.UpdateEffectsForFrame(scene);
            }
        }

        public void SetTechnique(string technique)
        {
            foreach (var kv in pegs) {
                kv.Value.SetTechnique(technique);
            }
            foreach (var kv in dyingPegs) {
                kv.Value.SetTechnique(technique);
            }
        }

        public void UpdateHoleEffectsForFrame(Scene scene)
        {
            // Hole effects are updated separately from the peg effects.
            foreach (var kv in holes) {
                kv.Value.UpdateEffectsForFrame(scene);
            }
        }
    }
}
