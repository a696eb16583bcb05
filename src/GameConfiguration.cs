/*
 * Defines what a game session shows and how it progresses: subclasses must supply a board index,
 * peg indices and a mode, while the other members default to layout 0, transition 0, no extra
 * unlock, everything unlocked and solved, menu indices mapping directly to layouts, and an Advance
 * that does nothing.
 */
using System.Collections.Generic;

namespace solitaire {
    abstract class GameConfiguration {

        public virtual int layoutIndex {
            get { return 0; }
        }

        public virtual bool isUnlocked {
            get { return true; }
        }

        public virtual bool isSolved {
            get { return true; }
        }

        public virtual int transitionIndex {
            get { return 0; }
        }

        public abstract int boardIndex {
            get;
        }

        public abstract List<int> pegIndeces {
            get;
        }

        public abstract GameMode mode {
            get;
        }

        public virtual int extraUnlock { get { return 0; } }

        public virtual bool IsSectionUnlocked(int menuIndex) {
            return true;
        }

        public virtual bool IsLayoutUnlocked(int menuIndex) {
            return true;
        }

        public virtual int LayoutIndexForMenu(int menuIndex) {
            return menuIndex;
        }

        public virtual void Advance() {
        }

        /// <summary>
        /// Configurations are cloneable.
        /// </summary>
        public virtual GameConfiguration Clone() {
            // A shallow copy: reference fields such as peg lists stay shared between the clone and
            // the original.
            return (GameConfiguration)this.MemberwiseClone();
        }
    }
}
