using System;
using System.Collections.Generic;

namespace solitaire {
    class PuzzleConfig : GameConfiguration {
        /// Game state and progress could share a class, but these logically
        /// need to be separated since configuration has current state, while the
        /// progress is the state of a whole game.
        readonly GameState gameState;

        /// For challenge and puzzle games, index of the board appearance.
        public int boardIdx = 0;

        public const int numLayoutsPerBoard = 8;

        /// For challenge and puzzle games, index of the puzzle layout.
        public int puzzleIndex = 0;

        /// <summary>
        /// Always references one of allPegs, singlePeg or boardPegs. Those lists are reused and
        /// refilled, so a list returned earlier by pegIndeces can change afterwards.
        /// </summary>
        List<int> pegs;
        List<int> singlePeg = new List<int>() { 0 };

        const int numCameraDirections = 4;
        List<int> boardPegs = new List<int> { 0, 1, 2, 3 };

        public PuzzleConfig(GameState gameState) {
            this.gameState = gameState;

            // Default to use all pegs.
            this.pegs = AttractConfig.allPegs;
        }

        /// <summary>
        /// Sets the puzzle config to show a single peg. If the peg is the last on its rotation,
        /// shows the other pegs of that rotation instead: the first two always, the third only
        /// when it is unlocked.
        /// </summary>
        public void SetSpecificPeg(int pegIndex) {

            // If specific peg setting is the last peg on the squad, reset to showing the whole set.
            if (pegIndex % numCameraDirections == numCameraDirections - 1) {
                // Runs only when pegIndex is the last on its rotation (pegIndex % 4 == 3).
                this.boardPegs.Clear();

                for (int i = 0; i < numCameraDirections - 1; ++i) {

                    // Add the index of the peg on this rotation.
                    var attractIndex = i + pegIndex - numCameraDirections + 1;
                    // For pegIndex 7, this checks 4, 5 and 6. The pegs 4 and 5 are always added, 6
                    // only when unlocked, and 7 itself never.
                    if (i < 2 || gameState.Progress.IsPegUnlocked(attractIndex)) {
                        this.boardPegs.Add(attractIndex);
                    }
                }

                this.pegs = this.boardPegs;
            } else {
                // Reuses the same list instead of allocating a new one.
                singlePeg.Clear();
                singlePeg.Add(pegIndex);
                this.pegs = singlePeg;
            }
        }

        /// <summary>
        /// Gets the peg index of the first peg on this board.
        /// </summary>
        public int nativePegIndex {
            get { return boardIdx * numCameraDirections; }
        }

        /// <summary>
        /// Sets the configuration to use all pegs on this board, rather than a single peg.
        /// </summary>
        public void SetBoardPegs() {
            this.boardPegs.Clear();

            // For boardIdx 2, this adds pegs 8, 9, 10 and 11.
            for (int i = 0; i < numCameraDirections; ++i) {
                this.boardPegs.Add(nativePegIndex + i);
            }

            this.pegs = this.boardPegs;
        }
        
        override public bool isUnlocked {
            // Progress is keyed by mode and flat layout index.
            get { return gameState.Progress.GetStats(this.mode, this.layoutIndex).unlocked; }
        }

        override public bool isSolved {
            get { return gameState.Progress.GetStats(this.mode, this.layoutIndex).solved; }
        }

        override public bool IsLayoutUnlocked(int menuIndex) {
            return gameState.Progress.GetStats(this.mode,
                LayoutIndexForMenu(menuIndex)).unlocked;
        }

        override public int boardIndex {
            get { return boardIdx; }
        }

        override public List<int> pegIndeces {
            get {
                return pegs;
            }
        }

        override public GameMode mode {
            get { return GameMode.puzzle; }
        }

        /// <summary>
        /// Total index into layout format for the current puzzle.
        /// </summary>
        override public int layoutIndex {
            // For example, boardIdx 2 and puzzleIndex 5 give layout 21.
            get { return boardIdx * numLayoutsPerBoard + puzzleIndex; }
        }

        override public int transitionIndex {
            // For example, puzzleIndex 5 gives transition 1.
            get {
                // Default trasition is indexed by 0 for the straight-down position,
                // so just cycle through transitions.
                return puzzleIndex % numCameraDirections;
            }
        }

        override public int extraUnlock {
            get {
                // For example, board 1 with puzzleIndex 3 is layout 11. The next board is 2, so
                // this returns 16 when more than 16 layouts exist. A value of 0 means nothing
                // extra to unlock.
                int nextBoard = (layoutIndex / numLayoutsPerBoard) + 1;
                if (nextBoard * numLayoutsPerBoard >= gameState.layouts.NumLayouts(this.mode)) {
                    // If we've unlocked the last layout available for this mode (likely
                    // the attract layout), there is no next board to unlock.
                    return 0;
                }
                if (puzzleIndex != 3) {
                    // The next board is only unlocked from the fourth layout of this board.
                    return 0;
                }
                // Unlock the first layout for the next board.
                return nextBoard * numLayoutsPerBoard;
            }
        }

        override public void Advance() {
            // The board must be computed before puzzleIndex wraps. For example, board 0 at puzzle
            // 7 becomes board 1 at puzzle 0, which is layout 8.
            boardIdx = (this.layoutIndex + 1) / numLayoutsPerBoard;
            puzzleIndex = (puzzleIndex + 1) % numLayoutsPerBoard;
        }

        /// <summary>
        /// Checks if a section is considered unlocked, based on the first layout of that section.
        /// </summary>
        override public bool IsSectionUnlocked(int menuIndex) {
            // menuIndex here is a board index; only that board's first layout is checked.
            return gameState.Progress.GetStats(this.mode, menuIndex * numLayoutsPerBoard).unlocked;
        }

        override public int LayoutIndexForMenu(int menuIndex) {
            return boardIdx * numLayoutsPerBoard + menuIndex;
        }

        /// <summary>
        /// Returns 0 both when the first layout is unsolved and when all are solved.
        /// </summary>
        public int FirstUnsolvedInSection() {
            for (int i = 0; i < numLayoutsPerBoard; ++i) {
                if (!gameState.Progress.GetStats(this.mode, LayoutIndexForMenu(i)).solved) {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the board of the first unsolved layout, or 0 when all are solved.
        /// </summary>
        public int FirstIncompleteSection() {
            int numLayouts = gameState.layouts.NumLayouts(this.mode);
            for (int i = 0; i < numLayouts; ++i) {
                if (!gameState.Progress.GetStats(this.mode, i).solved) {
                    return i / numLayoutsPerBoard;
                }
            }

            return 0;
        }
    }
}
