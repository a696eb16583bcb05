/*
 * Represents an integer grid coordinate with value equality, usable as a dictionary key directly
 * or through the nested Comparer, which applies the same equality and hash.
 */
using System.Collections.Generic;

namespace solitaire {
    /// <summary>
    /// A position in and x,y integer "bit" grid.
    /// </summary>
    struct Position {
        public int x;
        public int y;

        public Position(int x, int y) {
            this.x = x;
            this.y = y;
        }

        public static bool operator ==(Position a, Position b) {
            return (a.x == b.x && a.y == b.y);
        }

        public static bool operator !=(Position a, Position b) {
            return !(a == b);
        }
        
        public Position Offset(int dx, int dy) {
            return new Position(this.x + dx, this.y + dy);
        }

        public override bool Equals(object obj) {
            // Returns false for null or any object that is not a Position.
            return obj is Position && this == (Position)obj;
        }

        public override int GetHashCode() {
            // Packs x into the low bits and y shifted left by 16; for (3, 2) that is 3 | 131072 =
            // 131075.
            return (this.x | (this.y << 16)).GetHashCode();
        }

        public class Comparer : IEqualityComparer<Position> {
            public bool Equals(Position a, Position b) {
                return (a.x == b.x && a.y == b.y);
            }

            public int GetHashCode(Position p) {
                return (p.x | (p.y << 16)).GetHashCode();
            }
        }
    }
}
