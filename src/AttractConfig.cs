/*
 * Describes attract mode: the board comes from the public boardIdx field and the pegs from a
 * static index list that ShufflePegs reorders in place.
 */
using System;
using System.Collections.Generic;

namespace solitaire {
    class AttractConfig : GameConfiguration {
        /// <summary>
        /// Static, so ShufflePegs reorders it for every holder, including PuzzleConfig's default
        /// peg list.
        /// </summary>
        public static readonly List<int> allPegs = new List<int>() {
            0, 1, 2, 4, 5, 6, 8, 9, 10, 12, 13, 14, 16, 17, 18, 20, 21, 22, 24, 25, 26, 28, 29, 30
        };

        Random random = new Random((int)DateTime.Now.Ticks);

        public int boardIdx = 0;

        public override int boardIndex {
            get { return boardIdx; }
        }

        public override List<int> pegIndeces {
            get { return allPegs; }
        }

        public override GameMode mode {
            get { return GameMode.attract; }
        }

        public void ShufflePegs() {
            int count = allPegs.Count;
            for (int i = 0; i < count; ++i) {
                // Performs Count random pair swaps; a pair may pick the same index twice, which
                // leaves the list unchanged for that step.
                int first = random.Next(0, count);
                int second = random.Next(0, count);

                // swap.
                int tmp = allPegs[first];
                allPegs[first] = allPegs[second];
                allPegs[second] = tmp;
            }
        }
    }
}
