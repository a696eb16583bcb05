using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace solitaire
{
    /// <summary> A player's record of one layout. </summary>
    struct PlayerStats
    {
        public bool unlocked;
        public bool solved;
        public int bestMoves;
        public int bestSweep;
    }

    /// <summary> What a player has unlocked and solved, kept on the player's storage device. </summary>
    class PlayerProgress : StorageHandler
    {
        const int pegsPerWorld = 4;
        const int layoutsPerWorld = PuzzleConfig.numLayoutsPerBoard;

        public readonly PlayerIndex player;
        readonly LayoutLibrary layouts;
        readonly Dictionary<GameMode, PlayerStats[]> stats = new Dictionary<GameMode, PlayerStats[]>();

        public PlayerProgress(PlayerIndex player, LayoutLibrary layouts, StorageDevice storageDevice)
            : base("progress.txt", storageDevice)
        {
            this.player = player;
            this.layouts = layouts;
            foreach (GameMode mode in new GameMode[] { GameMode.tutorial, GameMode.puzzle, GameMode.expert }) {
                stats.Add(mode, new PlayerStats[layouts.NumLayouts(mode)]);
            }
            stats[GameMode.tutorial][0].unlocked = true;
            stats[GameMode.puzzle][0].unlocked = true;
            Load();
        }

        bool has(GameMode mode, int layoutIndex)
        {
            return stats.ContainsKey(mode) && layoutIndex >= 0 && layoutIndex < stats[mode].Length;
        }

        public PlayerStats GetStats(GameMode mode, int layoutIndex)
        {
            return has(mode, layoutIndex) ? stats[mode][layoutIndex] : new PlayerStats();
        }

        public void Unlock(GameMode mode, int layoutIndex)
        {
            if (has(mode, layoutIndex) && !stats[mode][layoutIndex].unlocked) {
                stats[mode][layoutIndex].unlocked = true;
                BeginSave();
            }
        }

        /// <summary> The stats after a success: the fewest moves and the longest sweep are kept. </summary>
        static PlayerStats withSuccess(PlayerStats s, int moves, int sweep)
        {
            s.bestMoves = s.solved ? Math.Min(s.bestMoves, moves) : moves;
            s.bestSweep = s.solved ? Math.Max(s.bestSweep, sweep) : sweep;
            s.solved = true;
            return s;
        }

        public void LogSuccess(GameMode mode, int layoutIndex, int moves, int sweep)
        {
            if (has(mode, layoutIndex)) {
                stats[mode][layoutIndex] = withSuccess(stats[mode][layoutIndex], moves, sweep);
                BeginSave();
            }
        }

        /// <summary>
        /// Stars for a solution: 4 for the fewest moves with the longest sweep, 3 for the fewest moves,
        /// 2 for one move more, 1 for any other solution.
        /// </summary>
        public static int StarRating(Layout layout, int moves, int sweep)
        {
            if (moves <= layout.info.minMoves)
                return (sweep >= layout.info.maxSweep) ? 4 : 3;
            return (moves == layout.info.minMoves + 1) ? 2 : 1;
        }

        int starRating(int layoutIndex, PlayerStats s)
        {
            return s.solved ? StarRating(layouts.LoadLayout(GameMode.puzzle, layoutIndex), s.bestMoves, s.bestSweep) : 0;
        }

        /// <summary> The stars of a puzzle, 0 while it is unsolved. </summary>
        public int GetStarRating(int layoutIndex)
        {
            return starRating(layoutIndex, GetStats(GameMode.puzzle, layoutIndex));
        }

        /// <summary> The puzzle of the peg's world on which the third peg and the team are won. </summary>
        public static int LayoutForPeg(int pegIndex)
        {
            return (pegIndex / pegsPerWorld + 1) * layoutsPerWorld - 1;
        }

        /// <summary> The first two pegs of a world come with the world; the third needs 3 stars, the team 4. </summary>
        public static int StarsNeededToUnlock(int pegIndex)
        {
            int patternIndex = pegIndex % pegsPerWorld;
            return (patternIndex < 2) ? 0 : patternIndex + 1;
        }

        bool isPegUnlocked(int pegIndex, int layoutIndex, int stars)
        {
            int needed = StarsNeededToUnlock(pegIndex);
            if (needed == 0)
                return GetStats(GameMode.puzzle, pegIndex / pegsPerWorld * layoutsPerWorld).unlocked;
            return LayoutForPeg(pegIndex) == layoutIndex && stars >= needed;
        }

        public bool IsPegUnlocked(int pegIndex)
        {
            int layoutIndex = LayoutForPeg(pegIndex);
            return isPegUnlocked(pegIndex, layoutIndex, GetStarRating(layoutIndex));
        }

        /// <summary> The peg that a success on a puzzle newly unlocks, 0 for none. Ask before LogSuccess. </summary>
        public int NewPegUnlock(GameMode mode, int layoutIndex, int moves, int sweep)
        {
            if (mode != GameMode.puzzle || !has(mode, layoutIndex))
                return 0;
            int stars = starRating(layoutIndex, withSuccess(stats[mode][layoutIndex], moves, sweep));
            int firstPeg = layoutIndex / layoutsPerWorld * pegsPerWorld;
            for (int peg = firstPeg; peg < firstPeg + pegsPerWorld; peg++) {
                if (!IsPegUnlocked(peg) && isPegUnlocked(peg, layoutIndex, stars))
                    return peg;
            }
            return 0;
        }

        bool allPuzzlesRated(int minStars, int changedIndex, PlayerStats changed)
        {
            PlayerStats[] puzzles = stats[GameMode.puzzle];
            for (int i = 0; i < puzzles.Length; i++) {
                if (starRating(i, (i == changedIndex) ? changed : puzzles[i]) < minStars)
                    return false;
            }
            return true;
        }

        public bool AllPuzzlesSolved()
        {
            return allPuzzlesRated(1, -1, new PlayerStats());
        }

        public bool AllPuzzlesPerfect()
        {
            return allPuzzlesRated(4, -1, new PlayerStats());
        }

        /// <summary> Whether a success makes all puzzles solved, or all perfect, for the first time. Ask before LogSuccess. </summary>
        public bool WillCompleteGamePhase(GameMode mode, int layoutIndex, int moves, int sweep)
        {
            if (mode != GameMode.puzzle || !has(mode, layoutIndex))
                return false;
            PlayerStats after = withSuccess(stats[mode][layoutIndex], moves, sweep);
            return (!AllPuzzlesSolved() && allPuzzlesRated(1, layoutIndex, after))
                || (!AllPuzzlesPerfect() && allPuzzlesRated(4, layoutIndex, after));
        }

        protected override string convertToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kvp in stats) {
                for (int i = 0; i < kvp.Value.Length; i++) {
                    PlayerStats s = kvp.Value[i];
                    sb.AppendFormat("{0} {1} {2} {3} {4} {5}\n", kvp.Key, i, s.unlocked, s.solved, s.bestMoves, s.bestSweep);
                }
            }
            return sb.ToString();
        }

        protected override void initFromString(string s)
        {
            foreach (string line in s.Split('\n')) {
                string[] args = line.Split();
                if (args.Length < 6)
                    continue;
                GameMode mode = (GameMode)Enum.Parse(typeof(GameMode), args[0]);
                int i = int.Parse(args[1]);
                if (has(mode, i)) {
                    stats[mode][i].unlocked = bool.Parse(args[2]);
                    stats[mode][i].solved = bool.Parse(args[3]);
                    stats[mode][i].bestMoves = int.Parse(args[4]);
                    stats[mode][i].bestSweep = int.Parse(args[5]);
                }
            }
        }
    }
}
