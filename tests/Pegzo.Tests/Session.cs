using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using solitaire;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pegzo.Tests
{
    /// <summary>
    /// The real game, started with saved games of its own and run frame by frame, with keys pressed as in the terminal.
    /// </summary>
    class Session
    {
        public readonly solitaire.Game game;
        /// <summary>
        /// A folder for each session, so saved games never leak between sessions.
        /// </summary>
        public readonly string dataFolder = Path.Combine(Path.GetTempPath(), "pegzo-tests", Guid.NewGuid().ToString("N"));

        public Session(Action<PlayerProgress> progress = null)
        {
            // Set before the game is built so it only sees this folder. The variable is
            // process-wide, which is why tests in this assembly never run in parallel.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            game = new solitaire.Game();
            if (progress != null) {
                // Saved progress is written and finished before the first frame runs, so the game
                // loads it at start.
                PlayerProgress saved = Progress();
                progress(saved);
                while (saved.IsSaving) Thread.Sleep(1);
            }
            TickUntil("Buy the full game");
            Tick(1); // the gui's controllers are shared by every game: let them see the keys released
        }

        public string Screen { get { return FrameText.Last; } }

        public LayoutLibrary Layouts { get { return new LayoutLibrary(game.Content); } }

        /// <summary> The progress of player one as the game keeps it. </summary>
        public PlayerProgress Progress()
        {
            var device = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            return new PlayerProgress(PlayerIndex.One, Layouts, device);
        }

        public void Tick(int frames)
        {
            for (int i = 0; i < frames; i++) game.Tick();
        }

        /// <summary> Runs frames until the screen shows the text, for at most ten seconds. </summary>
        public void TickUntil(string text)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Always runs at least one frame. After ten seconds the assert fails and shows the
            // screen.
            do game.Tick(); while (!Screen.Contains(text) && clock.Elapsed.TotalSeconds < 10);
            Assert.Contains(text, Screen);
        }

        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys) {
                Keyboard.Press(key, false);
                // Each key gets three frames before the next one is pressed.
                Tick(3);
            }
        }

        public void Jump(Keys key)
        {
            Keyboard.Press(key, true);
            Tick(3);
        }

        /// <summary> Signs in from the title and goes through to the world menu. </summary>
        public void Play()
        {
            Press(Keys.Enter);
            TickUntil("World");
        }

        /// <summary> From the world menu, starts the first unsolved puzzle of the first world with an unsolved one. </summary>
        public void StartPuzzle()
        {
            Press(Keys.Enter, Keys.Enter, Keys.Enter);
            TickUntil("Target:");
        }

        /// <summary>
        /// Kept in the same order as GameState.moveDirections, because arrows[d] is pressed for
        /// direction d.
        /// </summary>
        static readonly Keys[] arrows = { Keys.Left, Keys.Right, Keys.Down, Keys.Up };

        /// <summary> Moves the cursor to each jumping peg and jumps it, for the jumps given. </summary>
        public void PlayJumps(BoardState board, Position[] from, Position[] to)
        {
            for (int i = 0; i < from.Length; i++) {
                // The local board's selection follows the game cursor. This loop ends only if some
                // allowed direction keeps leading toward the peg.
                while (board.Selection != from[i]) {
                    for (int d = 0; d < 4; d++) {
                        var md = GameState.moveDirections[d];
                        int dx = from[i].x - board.Selection.x, dy = from[i].y - board.Selection.y;
                        if ((dx * md.dx > 0 || dy * md.dy > 0) && board.MoveSelection(md.dx, md.dy)) {
                            Press(arrows[d]);
                            break;
                        }
                    }
                }
                for (int d = 0; d < 4; d++) {
                    var md = GameState.moveDirections[d];
                    // A jump lands two cells away, over one peg.
                    if (from[i].Offset(2 * md.dx, 2 * md.dy) == to[i]) {
                        // The local board is updated before the key press so that later selection
                        // moves match the game.
                        board.DoMove(board.CreateMove(md.dx, md.dy));
                        Jump(arrows[d]);
                    }
                }
            }
        }

        public void Solve(Layout layout)
        {
            // The jump positions and destinations are paired by index.
            PlayJumps(new BoardState(layout), layout.solutionJumpPositions, layout.solutionJumpDestinations);
        }
    }
}
