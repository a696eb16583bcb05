/*
 * Describes the tutorial: board 0, a static single-peg list holding peg index 0, and base class
 * defaults for everything else.
 */
using System.Collections.Generic;

namespace solitaire {
    class TutorialConfig : GameConfiguration {
        static List<int> firstPeg = new List<int> { 0 };

        public override int boardIndex {
            get { return 0; }
        }

        public override List<int> pegIndeces {
            get { return firstPeg; }
        }

        public override GameMode mode {
            get { return GameMode.tutorial; }
        }
    }
}
