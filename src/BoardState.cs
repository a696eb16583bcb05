/*
 * Holds a peg-solitaire board as a map from position to whether a peg sits there. It checks and
 * applies orthogonal two-step jumps around a movable selection, and keeps a stack of applied moves
 * for undo. Jump statistics are recomputed from that stack after every DoMove and UndoMove: the
 * longest chain of jumps by one peg, the current chain and the number of separate moves. Success
 * is judged by comparing the board with the layout's end map.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace solitaire
{
    class BoardState
    {
        /// <summary>
        /// Maps every hole on the board to true when it holds a peg; positions absent from the map
        /// are off the board.
        /// </summary>
        public Dictionary<Position, bool> board;
        /// <summary>
        /// Target peg map from the layout, held by reference; lookups below expect it to have an
        /// entry for every board position.
        /// </summary>
        Dictionary<Position, bool> endPosition;
        Position selection;
        int numMoves;

        public Position Selection { get { return this.selection; } }
        public bool IsDirty { get { return this.moveHistory.Count > 0; } }

        private static Dictionary<Position, bool> initDirections()
        {
            Dictionary<Position, bool> dirs = new Dictionary<Position, bool>(new Position.Comparer());
            dirs.Add(new Position(1, 0), true);
            dirs.Add(new Position(-1, 0), true);
            dirs.Add(new Position(0, 1), true);
            dirs.Add(new Position(0, -1), true);
            return dirs;
        }

        /// <summary>
        /// The four unit orthogonal steps; isValidMove rejects any other direction, so diagonal or
        /// longer offsets are never jumps.
        /// </summary>
        private static readonly Dictionary<Position, bool> directions = initDirections();

        private Stack<Move> moveHistory = new Stack<Move>();
        private int bestSweepLength = 1;
        private int currentSweepLength = 1;
        
        public struct Move
        {
            public Position start;
            public Position taken;
            public Position end;
        }

        public BoardState(Layout layout)
        {
            this.board = new Dictionary<Position, bool>(layout.startPositions, new Position.Comparer());
            this.endPosition = layout.endPositions;
            // Starts on the first position the end map marks true, or on (0, 0) when it marks
            // none.
            this.selection = endPosition.Count(kv => kv.Value) > 0 ? endPosition.First(kv => kv.Value).Key : new Position(0, 0);
        }

        public IEnumerable<Position> IterNonEndHoles()
        {
            return board.Keys.Where(pos => !this.endPosition[pos]);
        }

        public IEnumerable<Position> IterEndHoles()
        {
            return endPosition.Where(kvp => kvp.Value).Select(kvp => kvp.Key);
        }

        public bool BoardContains(Position pos)
        {
            return board.ContainsKey(pos);
        }

        public bool MoveSelection(int dx, int dy)
        {
            Position np = selection.Offset(dx, dy);
            if (this.BoardContains(np))
            {
                this.selection = np;
                return true;
            }
            else return false;
        }

        private bool havePegAt(Position pos)
        {
            return board.ContainsKey(pos) && board[pos];
        }

        private bool haveHoleAt(Position pos)
        {
            return board.ContainsKey(pos) && !board[pos];
        }

        /// <summary>
        /// A jump needs a peg at pos, a peg on the next cell in the direction and an empty board
        /// cell two steps away; e.g. pos (3,3) with dir (1,0) checks pegs at (3,3) and (4,3) and a
        /// hole at (5,3).
        /// </summary>
        private bool isValidMove(Position pos, int dirx, int diry)
        {
            return
                directions.ContainsKey(new Position(dirx, diry)) &&
                this.havePegAt(pos) &&
                this.havePegAt(pos.Offset(dirx, diry)) &&
                this.haveHoleAt(pos.Offset(2 * dirx, 2 * diry));
        }

        public bool IsValidMoveAway(int dirx, int diry)
        {
            return this.isValidMove(this.selection, dirx, diry);
        }

        public bool IsValidMoveInto(int dirx, int diry)
        {
            // Treats the selection as the landing hole: with selection (5,3) and dir (1,0) the
            // jump is checked from (3,3).
            return this.isValidMove(this.selection.Offset(-2 * dirx, -2 * diry), dirx, diry);
        }

        public bool IsValidMove(int dirx, int diry)
        {
            return IsValidMoveAway(dirx, diry);
        }

        private bool canPegMove(Position pos)
        {
            foreach (Position dir in directions.Keys)
            {
                if (this.isValidMove(pos, dir.x, dir.y))
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool CanSelectionMove()
        {
            return this.canPegMove(this.selection);
        }

        public bool CanMoveToSelection()
        {
            foreach (Position dir in directions.Keys)
            {
                if (this.IsValidMoveInto(dir.x, dir.y))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the move without validating it and moves the selection to the landing cell, so a
        /// follow-up jump by the same peg extends the sweep.
        /// </summary>
        public void DoMove(Move move)
        {
            this.board[move.start] = false;
            this.board[move.taken] = false;
            this.board[move.end] = true;
            this.selection = move.end;
            this.moveHistory.Push(move);
            this.updateSweepLengths();
        }

        public bool CanUndo()
        {
            return this.moveHistory.Count > 0;
        }

        public Move UndoMove()
        {
            // The popped move is gone before the statistics are recomputed, so they describe the
            // remaining history.
            Move move = this.moveHistory.Pop();
            updateSweepLengths();
            this.board[move.start] = true;
            this.board[move.taken] = true;
            this.board[move.end] = false;
            this.selection = move.start;
            return move;
        }

        public Move CreateMove(int dirx, int diry)
        {
            Move move;
            // Nothing is validated here: if the selection holds a peg it is the start, otherwise
            // the selection is taken as the landing cell and the start lies two steps back against
            // the direction.
            move.start = this.havePegAt(this.selection) ? this.selection : this.selection.Offset(-2 * dirx, -2 * diry);
            move.taken = move.start.Offset(dirx, diry);
            move.end = move.start.Offset(2 * dirx, 2 * diry);
            return move;
        }

        public bool CanMove()
        {
            foreach (KeyValuePair<Position, bool> kv in board)
            {
                if (kv.Value && this.canPegMove(kv.Key))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Suceeded()
        {
            foreach (KeyValuePair<Position, bool> kv in board)
            {
                // Success means every board cell matches the end map, pegs and holes alike.
                if (kv.Value != endPosition[kv.Key])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replays the history oldest first; a move starting where the previous one ended continues
        /// a sweep, and any other move opens a new sweep and counts as a move. E.g. jumps (1,1) to
        /// (3,1), (3,1) to (5,1), then (0,0) to (2,0) give best 2, current 1, moves 2; an empty
        /// history gives 1, 1, 0.
        /// </summary>
        void updateSweepLengths()
        {
            bestSweepLength = 1;
            currentSweepLength = 1;
            numMoves = 0;
            Position prevEnd = new Position(int.MaxValue, int.MaxValue);
            foreach (var m in moveHistory.Reverse())
            {
                if (m.start == prevEnd)
                {
                    currentSweepLength++;
                    if (currentSweepLength > bestSweepLength)
                    {
                        bestSweepLength = currentSweepLength;
                    }
                }
                else
                {
                    currentSweepLength = 1;
                    numMoves++;
                }
                prevEnd = m.end;
            }
        }

        public int BestSweepLength { get { return this.bestSweepLength; } }
        public int CurrentSweepLength { get { return this.currentSweepLength; } }
        public int NumMoves { get { return this.numMoves; } }
        /// <summary>
        /// NumPegs counts occupied cells, NumJumps counts every applied jump, and NumHoles counts
        /// all board cells whether filled or not.
        /// </summary>
        public int NumPegs { get { return board.Count(kvp => kvp.Value); } }
        public int NumJumps { get { return this.moveHistory.Count; } }
        public int NumHoles { get { return board.Count; } }
    }
}
