/*
 * Drives the whole game from its start through a Session: keys are pressed, frames are ticked
 * until a given text shows in the composed screen, and the tests then check the screen text or the
 * saved progress. Most sessions begin from progress seeded by a delegate such as tutorialDone,
 * which lets Play and StartPuzzle reach the puzzles directly. Guide.IsTrialMode is one shared
 * static flag. The two tests that turn it off restore it in a finally block, because the other
 * tests expect trial mode, for example the "Buy the full game" title item.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using solitaire;
using Xunit;

namespace Pegzo.Tests
{
    /// <summary> The jobs of the game, walked from its start with the keys. </summary>
    public class GameFlowTests
    {
        /// <summary>
        /// Seeds progress with tutorial layout 0 logged as solved; most tests start from this.
        /// </summary>
        static void tutorialDone(PlayerProgress p)
        {
            p.LogSuccess(GameMode.tutorial, 0, 0, 0);
        }

        [Fact]
        public void StartShowsTheTitleMenuAfterLoading()
        {
            var session = new Session();
            foreach (string item in new[] { "Play", "Options", "Help", "Buy the full game", "Exit" })
                Assert.Contains(item, session.Screen);
        }

        [Fact]
        public void MenusReachHelpPagesAndTheControlsSubroutineAndGoBack()
        {
            var session = new Session();
            // Down twice then Enter reaches a help list, and Enter again opens its first page.
            session.Press(Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
            session.TickUntil("Jump a peg over its neighbour");
            // Back, then Up and Enter, opens the controls page. The first Escape must return to
            // the help page it was opened from, and the second must return to the title.
            session.Press(Keys.Back, Keys.Up, Keys.Enter);
            session.TickUntil("Shift+arrows or E S D F: jump");
            session.Press(Keys.Escape);
            session.TickUntil("Moves and sweeps");
            session.Press(Keys.Escape);
            session.TickUntil("Buy the full game");
        }

        [Fact]
        public void SignOutLeadsToTheTitleAndALostStorageDeviceToItsPage()
        {
            var session = new Session(tutorialDone);
            session.Play();
            // Signing out in the middle of play must bring the title back.
            SignedInGamer.SignOut(PlayerIndex.One);
            session.TickUntil("Buy the full game");

            session.Play();
            // StorageDevice.IsConnected in the stub is Directory.Exists on a SavedGames folder, so
            // deleting this folder makes the device report itself disconnected.
            Directory.Delete(Path.Combine(session.dataFolder, "SavedGames"), true);
            session.TickUntil("The storage device holding your progress is gone");
            session.Press(Keys.Enter);
            session.TickUntil("Buy the full game");
        }

        [Fact]
        public void TutorialDemoThenThePlayersTurnMarksItDone()
        {
            // Unseeded progress: Enter on the title starts the tutorial, which plays a demo
            // ("Watch...") before handing over to the player.
            var session = new Session();
            session.Press(Keys.Enter);
            session.TickUntil("Welcome to Pegzo");
            session.Press(Keys.Enter, Keys.Enter);
            session.TickUntil("Watch...");
            session.TickUntil("Now it is your turn");
            session.Press(Keys.Enter);
            session.TickUntil("Move the cursor onto a peg");
            // Solving tutorial layout 0 must mark it solved in the saved stats, which the last
            // assert reads back.
            session.Solve(session.Layouts.LoadLayout(GameMode.tutorial, 0));
            session.TickUntil("If you ever get stuck");
            session.Press(Keys.Enter);
            session.TickUntil("Let's play!");
            session.Press(Keys.Enter);
            session.TickUntil("World");
            Assert.True(session.Progress().GetStats(GameMode.tutorial, 0).solved);
        }

        [Fact]
        public void ListsShowTheirLocksAndLeftRightChangesTheWorld()
        {
            // Puzzle 8 is unlocked on top of the finished tutorial, so the second world opens
            // while the third stays locked behind Space 4.
            var session = new Session(p => { tutorialDone(p); p.Unlock(GameMode.puzzle, 8); });
            session.Play();
            session.Press(Keys.Right);
            Assert.Contains("Space", session.Screen);
            Assert.DoesNotContain("Locked", session.Screen);
            session.Press(Keys.Enter);
            session.TickUntil("Space 1");
            session.Press(Keys.Escape, Keys.Right, Keys.Enter);
            Assert.Contains("Solve Space 4 to unlock this world.", session.Screen);

            // Back on the first world, the second puzzle is locked because nothing beyond puzzle 0
            // has been unlocked.
            session.Press(Keys.Left, Keys.Left, Keys.Enter);
            session.TickUntil("Industry 1");
            session.Press(Keys.Right);
            Assert.Contains("Solve the puzzle before this one", session.Screen);

            // Walks the peg list: peg and team locks name the star counts needed on Industry 8,
            // Astronaut is free, and a later peg waits on Space 4.
            session.Press(Keys.Left, Keys.Enter);
            session.TickUntil("Robot");
            session.Press(Keys.Right, Keys.Right);
            Assert.Contains("Get 3 stars on Industry 8 to unlock this peg.", session.Screen);
            session.Press(Keys.Right);
            Assert.Contains("Get 4 stars on Industry 8 to unlock this team.", session.Screen);
            session.Press(Keys.Right);
            Assert.Contains("Astronaut", session.Screen);
            Assert.DoesNotContain("Locked", session.Screen);
            session.Press(Keys.Right, Keys.Right, Keys.Right, Keys.Right);
            Assert.Contains("Solve Space 4 to unlock this peg.", session.Screen);
        }

        [Fact]
        public void SolvedPuzzleShowsItsResultsAndLeadsToTheNext()
        {
            var session = new Session(tutorialDone);
            // The layout is loaded first so Solve can play its known solution.
            var layout = session.Layouts.LoadLayout(GameMode.puzzle, 0);
            session.Play();
            session.StartPuzzle();
            session.Solve(layout);
            session.TickUntil("Solved!");
            Assert.Contains("Moves: " + layout.info.minMoves, session.Screen);
            // Expects a star rating of 4 after a solve in the layout's minMoves.
            Assert.Equal(4, session.Progress().GetStarRating(0));

            session.Press(Keys.Enter, Keys.Enter);
            session.TickUntil("Industry 2");
        }

        [Fact]
        public void DeadEndLeadsToTheNoMovesPageAndUndoReturnsToTheGame()
        {
            var session = new Session(tutorialDone);
            var layout = session.Layouts.LoadLayout(GameMode.puzzle, 0);
            var board = new BoardState(layout);
            var from = new System.Collections.Generic.List<Position>();
            var to = new System.Collections.Generic.List<Position>();
            // Builds a losing line off-screen. Each round lists the legal jumps, meaning a peg at
            // p, a peg at p+d and an empty hole at p+2d, all on the board. It plays the first of
            // them until none remain.
            while (board.CanMove()) {
                // Take the first jump that isn't the solution's, then any.
                var moves = board.board.Keys.SelectMany(p => GameState.moveDirections.Select(md => new { p, md }))
                    .Where(m => board.board[m.p] && board.board.ContainsKey(m.p.Offset(m.md.dx, m.md.dy)) && board.board[m.p.Offset(m.md.dx, m.md.dy)]
                        && board.board.ContainsKey(m.p.Offset(2 * m.md.dx, 2 * m.md.dy)) && !board.board[m.p.Offset(2 * m.md.dx, 2 * m.md.dy)]).ToList();
                // Only the first move avoids the solution's first jump. If that jump is the only
                // move, FirstOrDefault gives null and ?? falls back to it.
                var m0 = moves.FirstOrDefault(m => from.Count > 0 || m.p != layout.solutionJumpPositions[0] || m.p.Offset(2 * m.md.dx, 2 * m.md.dy) != layout.solutionJumpDestinations[0]) ?? moves[0];
                var move = new BoardState.Move { start = m0.p, taken = m0.p.Offset(m0.md.dx, m0.md.dy), end = m0.p.Offset(2 * m0.md.dx, 2 * m0.md.dy) };
                from.Add(move.start);
                to.Add(move.end);
                board.DoMove(move);
            }
            // The greedy line must end unsolved, or the page under test would never appear.
            Assert.False(board.Suceeded());

            session.Play();
            session.StartPuzzle();
            // A jump Up from the starting selection is expected to leave the counter at 0.
            session.Jump(Keys.Up);
            Assert.Contains("Moves:0", session.Screen);
            session.PlayJumps(new BoardState(layout), from.ToArray(), to.ToArray());
            // If one peg is left but the board did not succeed, the peg stands in the wrong hole.
            // With more pegs left, the page is the no-moves one.
            session.TickUntil(board.NumPegs == 1 ? "Wrong hole" : "No moves left");
            // Back undoes the last jump, so the counter drops by one, to from.Count - 1.
            session.Press(Keys.Back);
            session.TickUntil("Target:");
            Assert.Contains("Moves:" + (from.Count - 1), session.Screen);
        }

        [Fact]
        public void FourthPuzzleUnlocksTheNextWorldAnnouncedOnce()
        {
            // Puzzles 0 to 2 are logged solved and their successors unlocked, so puzzle index 3,
            // shown as Industry 4, is playable.
            var session = new Session(p => {
                tutorialDone(p);
                for (int i = 0; i < 3; i++) { p.Unlock(GameMode.puzzle, i + 1); p.LogSuccess(GameMode.puzzle, i, 99, 1); }
            });
            var layout = session.Layouts.LoadLayout(GameMode.puzzle, 3);
            session.Play();
            session.StartPuzzle();
            Assert.Contains("Industry 4", session.Screen);
            session.Solve(layout);
            session.TickUntil("Solved!");
            session.Press(Keys.Enter);
            session.TickUntil("You have unlocked a new world of puzzles.");
            session.Press(Keys.Enter);
            session.TickUntil("Next puzzle");

            // Down then Enter on the results page replays the same puzzle. A second solve must go
            // straight to "Next puzzle" without the world announcement, and puzzle 8 stays
            // unlocked.
            session.Press(Keys.Down, Keys.Enter);
            session.TickUntil("Target:");
            session.Solve(layout);
            session.TickUntil("Solved!");
            session.Press(Keys.Enter);
            session.TickUntil("Next puzzle");
            Assert.True(session.Progress().GetStats(GameMode.puzzle, 8).unlocked);
        }

        [Fact]
        public void LastPuzzleCompletesTheGameWithScrollingStats()
        {
            // The full game is needed so the last puzzle is not behind the upsell.
            Guide.IsTrialMode = false;
            try {
                var session = new Session(p => {
                    tutorialDone(p);
                    // Puzzles 0 to 62 are solved, so index 63, shown as "Rural 8", is the one
                    // left.
                    for (int i = 0; i < 63; i++) { p.Unlock(GameMode.puzzle, i + 1); p.LogSuccess(GameMode.puzzle, i, 99, 1); }
                });
                session.Play();
                session.StartPuzzle();
                Assert.Contains("Rural 8", session.Screen);
                session.Solve(session.Layouts.LoadLayout(GameMode.puzzle, 63));
                session.TickUntil("Solved!");
                session.Press(Keys.Enter);
                session.TickUntil("You have unlocked a new peg.");
                session.Press(Keys.Enter, Keys.Enter);
                session.TickUntil("Every puzzle is solved.");
                session.Press(Keys.Enter);
                session.TickUntil("Play");
            } finally {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void OptionsAreAdjustedWithinTheirRangeAndSaved()
        {
            var session = new Session(tutorialDone);
            session.Play();
            session.Press(Keys.Escape, Keys.Down, Keys.Enter);
            session.TickUntil("Music volume");
            // Eleven Lefts on music volume and one Left on the next option are saved as -30 and
            // -3. If both start at 0, one step is 3 dB, and eleven steps would give -33, so the
            // music volume is held at -30.
            for (int i = 0; i < 11; i++) session.Press(Keys.Left);
            session.Press(Keys.Down, Keys.Left, Keys.Escape);
            session.TickUntil("Buy the full game");

            // Reads the options from the storage device the selector returns for player one.
            var options = new PlayerOptions(Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null)));
            // Reloads every 10 ms, up to 100 times, until the music volume is no longer 0. The
            // saved values may appear after the menu has closed.
            for (int i = 0; i < 100 && options.VolumesDb[0] == 0; i++) {
                Thread.Sleep(10);
                options.Load();
            }
            Assert.Equal(new[] { -30, -3 }, options.VolumesDb);
        }

        [Fact]
        public void TrialLocksTheSixthPuzzleBehindTheUpsellAndTheMarketplaceSellsNothing()
        {
            // Puzzles 1 to 5 are unlocked. The sixth puzzle must still show the upsell in trial
            // mode.
            var session = new Session(p => { tutorialDone(p); for (int i = 1; i < 6; i++) p.Unlock(GameMode.puzzle, i); });
            session.Play();
            session.Press(Keys.Enter);
            session.TickUntil("Industry 1");
            session.Press(Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
            session.TickUntil("Peg");
            session.Press(Keys.Escape, Keys.Right, Keys.Enter);
            session.TickUntil("This puzzle is in the full game.");
            // X on the upsell must change nothing after 10 ticks: the page stays and trial mode
            // stays on.
            session.Press(Keys.X);
            session.Tick(10);
            Assert.Contains("This puzzle is in the full game.", session.Screen);
            Assert.True(Guide.IsTrialMode);

            Guide.IsTrialMode = false;
            try {
                // With trial mode off, the same puzzle opens. The title then drops its "Buy the
                // full game" item.
                session.Press(Keys.Enter, Keys.Enter);
                session.TickUntil("Robot");
                session.Press(Keys.Escape, Keys.Escape, Keys.Escape);
                session.TickUntil("Play");
                Assert.DoesNotContain("Buy the full game", session.Screen);
            } finally {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void ExitItemEndsTheProgram()
        {
            var session = new Session();
            // Up from the first title item selects Exit, the last item.
            session.Press(Keys.Up);
            Keyboard.Press(Keys.Enter, false);
            // The game runs on its own task. Exit is called whatever the outcome, so the second
            // Wait always returns, and the test then checks that the run ended within 10 seconds.
            Task run = Task.Run(() => session.game.Run());
            bool ended = run.Wait(TimeSpan.FromSeconds(10));
            session.game.Exit();
            run.Wait();
            Assert.True(ended);
        }

        [Fact]
        public void PadLeavingPausesTheGame()
        {
            var session = new Session(tutorialDone);
            session.Play();
            session.StartPuzzle();
            // A pad for player two leaving is queued straight onto the event queue. One tick later
            // the pause menu must be showing.
            session.game.eventQueue.Enqueue(new Event(Func.controllerLeaves, new Controller(PlayerIndex.Two)));
            session.Tick(1);
            Assert.Contains("Resume", session.Screen);
        }
    }
}
