/*
 * Tests the puzzle progress rules by running a real PlayerProgress against the storage device that
 * the Guide selector returns. freshProgress points XDG_DATA_HOME at a new temporary folder and
 * then loads from it. loadProgress reads whatever is already saved in the current folder, so
 * calling it again after a save shows what persisted. solveAll logs puzzles from index zero at a
 * chosen number of moves above each minimum, always with the full sweep. The expected values come
 * from each layout's info in the shared LayoutLibrary.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using solitaire;
using Xunit;

namespace Pegzo.Tests
{
    /// <summary> The progress rules, through the real PlayerProgress on the stand-in's storage device. </summary>
    public class ProgressTests
    {
        /// <summary>
        /// The game is built once for the whole class, so that its Content can load layouts; every
        /// test shares it.
        /// </summary>
        static readonly solitaire.Game game = new solitaire.Game();
        static readonly LayoutLibrary layouts = new LayoutLibrary(game.Content);

        static PlayerProgress freshProgress()
        {
            // A new GUID folder on each call keeps one test's saves out of another's. The variable
            // is process-wide, so these tests depend on not running in parallel.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "pegzo-tests", Guid.NewGuid().ToString("N")));
            return loadProgress();
        }

        static PlayerProgress loadProgress()
        {
            // Calling Begin and then End at once, with no callback, completes the selector
            // synchronously and yields the device that PlayerProgress saves to.
            var device = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            return new PlayerProgress(PlayerIndex.One, layouts, device);
        }

        /// <summary>
        /// Logs puzzles 0 to count-1 only, so solveAll(p, last, …) leaves puzzle last unsolved.
        /// </summary>
        static void solveAll(PlayerProgress p, int count, int extraMoves)
        {
            for (int i = 0; i < count; i++) {
                var info = layouts.LoadLayout(GameMode.puzzle, i).info;
                p.LogSuccess(GameMode.puzzle, i, info.minMoves + extraMoves, info.maxSweep);
            }
        }

        [Fact]
        public void StarsAtTheirEdges()
        {
            var layout = layouts.LoadLayout(GameMode.puzzle, 10);
            int min = layout.info.minMoves, sweep = layout.info.maxSweep;
            // Four stars need both the minimum moves and the full sweep. One sweep short gives 3
            // stars, one extra move gives 2, and two extra moves give 1.
            Assert.Equal(4, PlayerProgress.StarRating(layout, min, sweep));
            Assert.Equal(3, PlayerProgress.StarRating(layout, min, sweep - 1));
            Assert.Equal(2, PlayerProgress.StarRating(layout, min + 1, sweep));
            Assert.Equal(1, PlayerProgress.StarRating(layout, min + 2, sweep));

            var progress = freshProgress();
            Assert.Equal(0, progress.GetStarRating(10));
            // The kept rating comes from the best moves (min+1) and the best sweep (sweep) across
            // both logs, which together rate 2 stars.
            progress.LogSuccess(GameMode.puzzle, 10, min + 1, sweep - 1);
            progress.LogSuccess(GameMode.puzzle, 10, min + 5, sweep);
            Assert.Equal(2, progress.GetStarRating(10));
        }

        [Fact]
        public void ProgressSurvivesASaveAndALoad()
        {
            var progress = freshProgress();
            Assert.True(progress.GetStats(GameMode.tutorial, 0).unlocked);
            Assert.True(progress.GetStats(GameMode.puzzle, 0).unlocked);
            Assert.False(progress.GetStats(GameMode.puzzle, 1).unlocked);
            // Expects the best moves to stay at 7 from the first log, and the best sweep to become
            // 2 from the second.
            progress.LogSuccess(GameMode.puzzle, 0, 7, 1);
            progress.LogSuccess(GameMode.puzzle, 0, 9, 2);
            progress.Unlock(GameMode.puzzle, 1);
            progress.Unlock(GameMode.puzzle, layouts.NumLayouts(GameMode.puzzle));
            while (progress.IsSaving) Thread.Sleep(1);

            // The loop above waits for the save to finish before a second PlayerProgress reads the
            // same folder.
            PlayerStats stats = loadProgress().GetStats(GameMode.puzzle, 0);
            Assert.True(stats.solved);
            Assert.Equal(7, stats.bestMoves);
            Assert.Equal(2, stats.bestSweep);
            Assert.True(loadProgress().GetStats(GameMode.puzzle, 1).unlocked);
        }

        [Fact]
        public void PegsUnlockWithTheirWorldOrWithStarsOnItsLastPuzzle()
        {
            var progress = freshProgress();
            Assert.True(progress.IsPegUnlocked(0) && progress.IsPegUnlocked(1));
            Assert.False(progress.IsPegUnlocked(2) || progress.IsPegUnlocked(3) || progress.IsPegUnlocked(4));
            // Unlocking puzzle 8 is expected to unlock pegs 4 and 5 with it, while peg 2 stays
            // locked until its stars are earned.
            progress.Unlock(GameMode.puzzle, 8);
            Assert.True(progress.IsPegUnlocked(4) && progress.IsPegUnlocked(5));

            // Pegs 2 and 3 share their world's last puzzle. Peg 2 comes at 3 stars and peg 3 at 4
            // stars. A result of 0 means nothing new: too few stars, the wrong puzzle, or a peg
            // already unlocked.
            int last = PlayerProgress.LayoutForPeg(2);
            Assert.Equal(last, PlayerProgress.LayoutForPeg(3));
            var info = layouts.LoadLayout(GameMode.puzzle, last).info;
            Assert.Equal(0, progress.NewPegUnlock(GameMode.puzzle, last, info.minMoves + 1, info.maxSweep));
            Assert.Equal(0, progress.NewPegUnlock(GameMode.puzzle, last - 1, info.minMoves, info.maxSweep));
            Assert.Equal(2, progress.NewPegUnlock(GameMode.puzzle, last, info.minMoves, info.maxSweep - 1));
            progress.LogSuccess(GameMode.puzzle, last, info.minMoves, info.maxSweep - 1);
            Assert.True(progress.IsPegUnlocked(2));
            Assert.Equal(0, progress.NewPegUnlock(GameMode.puzzle, last, info.minMoves, info.maxSweep - 1));
            Assert.Equal(3, progress.NewPegUnlock(GameMode.puzzle, last, info.minMoves, info.maxSweep));
            progress.LogSuccess(GameMode.puzzle, last, info.minMoves, info.maxSweep);
            Assert.True(progress.IsPegUnlocked(3));
            Assert.Equal(0, progress.NewPegUnlock(GameMode.puzzle, last, info.minMoves, info.maxSweep));
        }

        [Fact]
        public void GamePhasesCompleteOnlyTheFirstTime()
        {
            var progress = freshProgress();
            int last = layouts.NumLayouts(GameMode.puzzle) - 1;
            var info = layouts.LoadLayout(GameMode.puzzle, last).info;
            // Leaves every puzzle but the last solved at one move over its minimum, so the game
            // ends up solved but not perfect.
            solveAll(progress, last, 1);
            Assert.False(progress.AllPuzzlesSolved());
            // True only for the log that completes a phase; once that log is recorded, the same
            // result no longer completes anything.
            Assert.True(progress.WillCompleteGamePhase(GameMode.puzzle, last, info.minMoves + 1, info.maxSweep));
            progress.LogSuccess(GameMode.puzzle, last, info.minMoves + 1, info.maxSweep);
            Assert.True(progress.AllPuzzlesSolved());
            Assert.False(progress.AllPuzzlesPerfect());
            Assert.False(progress.WillCompleteGamePhase(GameMode.puzzle, last, info.minMoves + 1, info.maxSweep));

            // Re-solving every puzzle at its minimum with the full sweep leaves the perfect phase
            // waiting only on the last puzzle.
            solveAll(progress, last, 0);
            Assert.True(progress.WillCompleteGamePhase(GameMode.puzzle, last, info.minMoves, info.maxSweep));
            progress.LogSuccess(GameMode.puzzle, last, info.minMoves, info.maxSweep);
            Assert.True(progress.AllPuzzlesPerfect());
            Assert.False(progress.WillCompleteGamePhase(GameMode.puzzle, last, info.minMoves, info.maxSweep));
        }
    }
}
