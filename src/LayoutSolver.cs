/*
 * Plays back a layout's stored solution by posting cursor and move events into the event queue on
 * a timer. Each tick either steps the cursor one cell toward the next solution peg or, once that
 * peg is selected, posts a move toward its jump destination and advances to the next jump.
 * SolutionState reports what the board currently calls for.
 */
using System;
using Microsoft.Xna.Framework;
using solitaire;

namespace solitaire
{
    class LayoutSolver : IController
    {
        BoardState boardState;
        int nextJump;
        Position[] jumpPositions;
        Position[] jumpDestinations;
        bool slowPlayback;

        public enum State
        {
            shouldSelect,
            shouldJump,
            shouldUndo
        }

        /// <summary>
        /// Undo comes first when no jump is possible; otherwise the expected peg is looked up by
        /// the board's jump count, so jumps made outside this solver shift which peg is expected.
        /// </summary>
        public State SolutionState
        {
            get
            {
                if (!boardState.CanMove())
                {
                    return State.shouldUndo;
                }
                else if (boardState.Selection == jumpPositions[boardState.NumJumps])
                {
                    return State.shouldJump;
                }
                else
                {
                    return State.shouldSelect;
                }
            }
        }

        public LayoutSolver(Layout layout, BoardState boardState, bool slowPlayback)
        {
            this.boardState = boardState;
            this.slowPlayback = slowPlayback;
            this.jumpPositions = layout.solutionJumpPositions;
            this.jumpDestinations = layout.solutionJumpDestinations;
        }

        bool finished()
        {
            return nextJump >= jumpPositions.Length;
        }


        /// <summary>
        /// Returns the first listed direction whose neighbouring cell is on the board and whose x
        /// or y step has the same sign as the remaining gap; e.g. from (2,2) toward (2,5) only a
        /// direction with positive y qualifies. Returns Flag.none when no direction qualifies.
        /// </summary>
        Flag cursorDirection(Position desiredPos)
        {
            int dx = desiredPos.x - boardState.Selection.x;
            int dy = desiredPos.y - boardState.Selection.y;
            foreach (GameState.MoveDirection md in GameState.moveDirections)
            {
                Position potentialNextPos = boardState.Selection.Offset(md.dx, md.dy);
                if (boardState.BoardContains(potentialNextPos))
                {
                    if (dx * md.dx > 0)
                    {
                        return md.dir;
                    }
                    if (dy * md.dy > 0)
                    {
                        return md.dir;
                    }
                }
            }
            return Flag.none;
        }

        TimeSpan timeTillMove = TimeSpan.Zero;

        public override void Update(GameTime gameTime, EventQueue eventQueue)
        {
            // Jump if we've selected a peg that has an intended jump, or move there otherwise.
            if (!this.finished())
            {
                // timeTillMove starts at zero, so the first event goes out on the first update;
                // afterwards a move waits 400 ms (800 when slow) and a cursor step 100 ms (400
                // when slow).
                timeTillMove -= gameTime.ElapsedGameTime;
                if (timeTillMove.TotalSeconds <= 0)
                {
                    Position currentPeg = this.jumpPositions[this.nextJump];
                    if (this.boardState.Selection == currentPeg)
                    {
                        Position jumpDestination = this.jumpDestinations[this.nextJump];
                        eventQueue.Enqueue(new Event(Func.move, this.cursorDirection(jumpDestination), this));
                        this.nextJump++;
                        int wait = this.slowPlayback ? 800 : 400;
                        this.timeTillMove = new TimeSpan(0, 0, 0, 0, wait);
                    }
                    else
                    {
                        eventQueue.Enqueue(new Event(Func.cursor, this.cursorDirection(currentPeg), this));
                        int wait = this.slowPlayback ? 400 : 100;
                        this.timeTillMove = new TimeSpan(0, 0, 0, 0, wait);
                    }
                }
            }
        }
    }
}
