/*
 * Runs one game session: it holds the signed-in player's progress and options, loads a layout into
 * a fresh BoardState, scene and solver, and turns input events into moves, cursor steps and undos.
 * ProcessEvent applies a move to the board at once and hands it to the scene to animate, and the
 * scene's callback later plays the success or failure sound. Update drives the camera, board
 * animator, scene and an auto-solving solver each frame, then, once no move remains, counts down
 * finishDelay and queues an advance signal. Finishing a level successfully records the result and
 * unlocks further layouts in the player's progress.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace solitaire
{
    class GameState
    {
        #region Top-level interface

        /// <summary>
        /// Each entry pairs an input flag with a one-cell step and the clip played for a jump that
        /// way; down is -1 and up is +1 in y.
        /// </summary>
        public static readonly MoveDirection[] moveDirections = {
            new MoveDirection(Flag.left, -1, 0, "left"),
            new MoveDirection(Flag.right, 1, 0, "right"),
            new MoveDirection(Flag.down, 0, -1, "down"),
            new MoveDirection(Flag.up, 0, 1, "up")
        };

        GraphicsDeviceManager graphics;
        AudioManager sounds;
        Loader loader;
        EventQueue eventQueue;

        PlayerProgress progress; // used by the menu and win states
        public PlayerProgress Progress { get { return progress; } }
        public PlayerStats Stats {
            get {
                // Without a signed-in player's progress this yields fresh PlayerStats rather than
                // null.
                return progress != null ? progress.GetStats(currentConfig.mode, currentConfig.layoutIndex) : new PlayerStats();
            }
        }
        public PlayerOptions options;

        bool isDoingSignIn;
        public int worldToAnnounce = 0;
        public int pegToAnnounce = 0;
        public bool announceCompletion = false;

        TimeSpan finishDelay = TimeSpan.Zero;
        AttractConfig attractConfig = new AttractConfig();
        readonly Random random = new Random();

        public GameState(GraphicsDeviceManager graphics, Loader loader, EventQueue eventQueue)
        {
            this.graphics = graphics;
            this.sounds = loader.sounds;
            this.eventQueue = eventQueue;
            this.loader = loader;

            // Camera and layouts are taken from the loader before LoadAttractSequence, which
            // starts a camera sequence on this camera.
            this.camera = loader.sharedCamera;
            this.layouts = loader.layouts;

            GC.Collect();

            LoadAttractSequence();
            options = new PlayerOptions();
        }
        
        public void BeginSignIn(PlayerIndex player)
        {
            // if we don't already hold this player's data, load up the progress struct
            if (!HavePlayerData(player)) {
                isDoingSignIn = true;
                // The load finishes through completeSignIn; until then IsDoingSignIn reports true.
                StorageHandler.BeginLoad(player, layouts, completeSignIn);
            }
        }

        void completeSignIn(PlayerProgress progress, PlayerOptions options)
        {
            // A null argument keeps the current value, so a load that returns nothing leaves the
            // existing progress and options in place.
            if (progress != null) {
                this.progress = progress;
            }
            if (options != null) {
                this.options = options;
                sounds.SetVolumes(options);
            }
            isDoingSignIn = false;
        }
        
        public bool IsDoingSignIn()
        {
            return isDoingSignIn;
        }

        public bool HavePlayerData(PlayerIndex player)
        {
            return progress != null && player == progress.player;
        }
        
        public void ReflectSignOut(PlayerIndex player)
        {
            // if the player whose data we hold is signing out, drop the data and reset the options
            if (HavePlayerData(player)) {
                SignOut();
            }
        }

        public void SignOut()
        {
            progress = null;
            // Options fall back to defaults and are pushed to the audio volumes at once.
            options = new PlayerOptions();
            sounds.SetVolumes(options);
        }

        #endregion
        
        #region Game control

        public readonly LayoutLibrary layouts;

        Scene scene;
        CompositeCamera camera;

        public BoardState boardState;
        public Layout layout;

        GameConfiguration currentConfig;
        LayoutSolver solver;

        bool autoSolve = false;
        MoveDirection lastDeniedDirection;

        public LayoutSolver Solver { get { return solver; } }

        public void LoadLayout(GameConfiguration gameConfig)
        {
            LoadLayout(gameConfig, false);
        }

        public void LoadLayout(GameConfiguration gameConfig, bool startPlay)
        {
            // Attract mode plays silently.
            sounds.muted = gameConfig.mode == GameMode.attract;
            scene = loader.Scene(gameConfig.boardIndex);

            // Stored before StartIntroAnim, which reads its transition and board index.
            currentConfig = gameConfig;
            if (startPlay) {
                StartIntroAnim();
            } else {
                scene.ResetStageRotation();
            }
            // The board animator only runs for a layout that is being played.
            loader.boardAnimator.enabled = startPlay;

            resetLayout(gameConfig);
            scene.SetActive(startPlay);
        }

        void resetLayout(GameConfiguration gameConfig)
        {
            layout = layouts.LoadLayout(gameConfig.mode, gameConfig.layoutIndex);
            boardState = new BoardState(layout);
            scene.SetLayout(boardState, gameConfig.pegIndeces, loader);
            // Attract layouts get no solver, so Solver is null there; tutorial mode is passed to
            // the solver as a flag.
            solver = (gameConfig.mode != GameMode.attract) ? new LayoutSolver(layout, boardState, gameConfig.mode==GameMode.tutorial) : null;
            this.autoSolve = false;
            // Clears announcements left over from the previous result.
            pegToAnnounce = 0;
            worldToAnnounce = 0;
            announceCompletion = false;
        }

        public void ResetCurrentLayout()
        {
            // Skipping the intro moves the scene straight to the board before the layout is
            // rebuilt.
            LookAtBoard();
            resetLayout(currentConfig);
            scene.SetActive(true);
        }
        
        public void LookAtBoard() 
        {
            scene.SkipIntroAnim(currentConfig.transitionIndex);
            sounds.SetMusicType(currentConfig.boardIndex);
        }
    
        void setBoardForAttract()
        {
            // A board index in [0, NumBoards).
            attractConfig.boardIdx = random.Next(loader.NumBoards); // but leave the peg types unchanged
            attractConfig.ShufflePegs();
            LoadLayout(attractConfig);
        }

        public GameConfiguration LoadAttractSequence()
        {
            attractConfig.ShufflePegs();
            // setBoardForAttract is handed to the camera sequence as its callback.
            camera.StartAnimSequence(guiCameras, setBoardForAttract);
            setGuiMusic();
            return attractConfig;
        }
        
        readonly static string[] guiCameras = {"gui-0-camera", "gui-1-camera", "gui-2-camera", "gui-3-camera", "gui-4-camera"};
        readonly static string[] boardCameras = {"board-0-camera"};
        readonly static string[] puzzleCameras = {"puzzle-0-camera"};
        readonly static string[] pegCameras = {"peg-0-camera"};
        
        public void StartAttractAnim()
        {
            camera.StartAnimSequence(guiCameras, null);
            setGuiMusic();
        }

        public void StartBoardSelectAnim()
        {
            camera.StartAnimSequence(boardCameras, null);
        }

        public void StartPuzzleSelectAnim()
        {
            camera.StartAnimSequence(puzzleCameras, null);
        }

        public void StartPegSelectAnim()
        {
            camera.StartAnimSequence(pegCameras, null);
        }

        public void StartIntroAnim()
        {
            scene.StartTransitionAnim(currentConfig.transitionIndex);
            sounds.SetMusicType(currentConfig.boardIndex);
        }
        
        public void StartDancing()
        {
            scene.StartDancing();
        }

        void setGuiMusic()
        {
            sounds.SetMusicType((currentConfig.mode == GameMode.attract) ? MusicType.title : MusicType.menu);
        }

        void startMove(MoveDirection md)
        {
            // The board is updated before the animation starts, so CanMove already reflects this
            // jump and levelOver runs while the jump is still animating.
            BoardState.Move move = boardState.CreateMove(md.dx, md.dy);
            boardState.DoMove(move);
            scene.StartMoveAnimation(move, md.animation, moveDoneCallback);
            if (!boardState.CanMove()) {
                levelOver();
            }
        }

        string lookupAnim(BoardState.Move move, bool reverse)
        {
            // A jump spans two cells, so half the delta gives the direction: start (2,3) to end
            // (4,3) gives dx 1, "right", or "left" when reversed for undo; "" is returned if no
            // direction matches.
            int dx = (move.end.x - move.start.x) / 2 * (reverse ? -1 : 1);
            int dy = (move.end.y - move.start.y) / 2 * (reverse ? -1 : 1);
            foreach (var md in moveDirections) {
                if (md.dx == dx && md.dy == dy) {
                    return md.animation;
                }
            }
            return "";
        }

        public void UndoMove()
        {
            if (boardState.CanUndo()) {
                // The selection before undo is kept so the scene can move the selection animation
                // from it to the restored one.
                Position old = boardState.Selection;
                BoardState.Move move = boardState.UndoMove(); // NB: destroys the lastMove variable
                scene.RefreshSelectionAnimation(boardState.Selection, old);
                scene.StartUndoAnimation(move, lookupAnim(move, true));
            } else {
                sounds.GuiDenied();
            }
        }

        void moveDoneCallback(bool allDone)
        {
            // allDone is true only when the scene has no other jump still running.
            if (allDone && !boardState.CanMove()) {
                if (boardState.Suceeded()) {
                    // The flag tells whether the level was solved in the layout's minimum number
                    // of moves.
                    sounds.LevelSuccess(boardState.NumMoves == layout.info.minMoves);
                    sounds.LevelSuccessEffect();
                    loader.boardAnimator.StartQuake();
                } else {
                    // The failure sound plays once per remaining peg, at most three times: two
                    // pegs left give two calls.
                    for (int count=3, idx=0; idx<Math.Min(count, boardState.NumPegs); idx++)
                        sounds.LevelFailure();
                }
            }
        }
        
        void levelOver()
        {
            // One second after the last move, Update queues the advance signal.
            finishDelay = new TimeSpan(0,0,1);
            if (boardState.Suceeded()) {
                int unlockWorld = currentConfig.extraUnlock;
                // An extraUnlock of 0 means no extra unlock; otherwise the target is unlocked only
                // if it isn't already.
                if (unlockWorld != 0 && !progress.GetStats(currentConfig.mode, unlockWorld).unlocked) {
                    progress.Unlock(currentConfig.mode, unlockWorld);
                    // Integer division turns a layout index into its board: if numLayoutsPerBoard
                    // were 5, index 12 would give world 2.
                    worldToAnnounce = unlockWorld / PuzzleConfig.numLayoutsPerBoard;
                }
                // Both announcement checks run before LogSuccess records this result, so they see
                // the progress as it was before this completion.
                pegToAnnounce = progress.NewPegUnlock(currentConfig.mode, currentConfig.layoutIndex, boardState.NumMoves, boardState.BestSweepLength);
                announceCompletion = progress.WillCompleteGamePhase(currentConfig.mode, currentConfig.layoutIndex, boardState.NumMoves, boardState.BestSweepLength);
                progress.LogSuccess(currentConfig.mode, currentConfig.layoutIndex, boardState.NumMoves, boardState.BestSweepLength);
                // The next layout index is unlocked on every success.
                progress.Unlock(currentConfig.mode, currentConfig.layoutIndex+1);
            }
        }
                
        /// <summary>
        /// Set when a move is accepted and cleared at the end of Update, so at most one move is
        /// taken per frame.
        /// </summary>
        bool doneMove = false;
        public void Update(GameTime gameTime)
        {
            camera.Update(gameTime);
            loader.boardAnimator.Update( gameTime );

            scene.Update(gameTime);

            if (solver != null && autoSolve) {
                solver.Update(gameTime, eventQueue);
            }
            
            // generally, don't process signals within a frame
            if (!boardState.CanMove() && finishDelay >= TimeSpan.Zero) {
                // Counting only happens while finishDelay is not negative; once it drops below
                // zero the advance signal is queued a single time, and the negative value stops
                // further signals until levelOver sets the delay again.
                finishDelay -= gameTime.ElapsedGameTime;
                if (finishDelay < TimeSpan.Zero)
                    eventQueue.QueueSignal(Flag.advance);
            }
            doneMove = false;
        }

        public bool ProcessEvent(Event e)
        {
            // The debug camera swallows cursor and move events so they don't reach the board.
            if (camera.IsDebugCam()) {
                if (e.function == Func.cursor || e.function == Func.move) {
                    return true; // state was handled, not the thing next in line
                }
            }
            // While auto-solving, events from a controller that is not automatic are refused,
            // leaving the board to the solver's queued events.
            if (autoSolve && e.controller != null && !e.controller.IsAutomatic) {
                return false;
            }
            // With no moves left only cancel and debug get through; debug then falls to the
            // default case and returns false.
            if (!boardState.CanMove() && e.function != Func.cancel && e.function != Func.debug) { // cancel is for undo
                return false; // state went unhandled
            }
            bool retVal = true; // state was handled, not the thing next in line
            switch (e.function) {
                case Func.move:
                    // A second move event in the same frame is consumed without acting.
                    if (doneMove)
                        break;
                    foreach (var md in moveDirections) {
                        if (e.flag == md.dir) {
                            if (boardState.IsValidMove(md.dx, md.dy)) {
                                startMove(md);
                                doneMove = true;
                                // Called after startMove, so the sound uses the sweep length that
                                // includes this jump.
                                sounds.LevelSweep(boardState.CurrentSweepLength);
                                // Leaves the direction loop once a move is taken.
                                break;
                            } else {
                                sounds.GuiDenied();
                            }
                        }
                    }
                    break;
                case Func.cursor:
                    Position oldPos = boardState.Selection;
                    foreach (MoveDirection md in moveDirections) {
                        if (e.flag == md.dir) {
                            // A successful step clears lastDeniedDirection; a blocked one records
                            // its direction.
                            bool didCursor = boardState.MoveSelection(md.dx, md.dy);
                            if (didCursor) {
                                sounds.GuiCursor();
                                lastDeniedDirection = null;
                            } else if (md != lastDeniedDirection) {
                                lastDeniedDirection = md;
                            }
                        }
                    }
                    // Called for every cursor event, whether or not the selection changed.
                    scene.RefreshSelectionAnimation(boardState.Selection, oldPos);
                    break;
                case Func.cancel:
                    UndoMove();
                    break;
                case Func.accept:
                    // Accept is consumed without any action.
                    break;
                default:
                    retVal = false;
                    break;
            }
            return retVal;
        }

        public class MoveDirection 
        {
            public readonly Flag dir;
            public readonly int dx;
            public readonly int dy;
            public readonly string animation;
            public MoveDirection(Flag dir, int dx, int dy, string animation)
            {
                this.dir = dir;
                this.dx = dx;
                this.dy = dy;
                this.animation = animation;
            }
        };

        #endregion
        
        ///////////////// SERVICING THE AUTOSOLVE FUNCTION ///////////////

        public LayoutSolver.State TutorialState { get { return solver.SolutionState; } }

        public void AutoSolve()
        {
            // Auto-solve only starts when a solver exists and the board's IsDirty is false; it
            // stays on until resetLayout turns it off.
            if (solver != null && !boardState.IsDirty) {
                autoSolve = true;
            }
        }

        ///////////////// DRAWING ///////////////
        
        public void Draw (GraphicsDevice gd)
        {
            scene.Draw(gd);
        }
    }
}
