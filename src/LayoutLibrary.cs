/*
 * Builds every layout the game can load, keyed by game mode. The tutorial, puzzle and expert sets
 * come from content, and the attract and none modes each get one layout built in code. Each layout
 * turns a 64-bit key into a map from each of 33 board holes to whether that hole's bit is set,
 * once for the start key and once for the end key. From bestSolution, a sequence of such keys, it
 * also derives the from and to hole of every jump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using PipelineObjects;


namespace solitaire
{
    /// <summary>
    /// Fields are fixed after construction. The jump arrays are derived in the constructor, so a
    /// bestSolution step that doesn't fill exactly one hole throws here.
    /// </summary>
    class Layout {
        public readonly LayoutInfo info;

        public readonly Dictionary<Position,bool> startPositions;
        public readonly Dictionary<Position,bool> endPositions;
        public readonly Position[] solutionJumpPositions, solutionJumpDestinations;

        
        public Layout(LayoutInfo info, Dictionary<Position,bool> startPositions, Dictionary<Position,bool> endPositions) {
            this.info = info;
            this.startPositions = startPositions;
            this.endPositions = endPositions;
            LayoutLibrary.getSolutionJumps(info, out solutionJumpPositions, out solutionJumpDestinations);
        }
    }


    class LayoutLibrary
    {
        readonly Dictionary<int,List<Layout>> layoutSets = new Dictionary<int,List<Layout>>();


        public LayoutLibrary(ContentManager content) {
            foreach (GameMode mode in new GameMode[] {GameMode.tutorial, GameMode.puzzle, GameMode.expert}) {
                // The asset name is the enum name, so GameMode.puzzle loads layouts\puzzle.
                var layoutInfos = content.Load<List<LayoutInfo>>(@"layouts\" + mode);
                List<Layout> layoutSet = new List<Layout>();
                foreach (var layoutInfo in layoutInfos) {
                    layoutSet.Add(new Layout(layoutInfo, Positions(layoutInfo.type, layoutInfo.key), Positions(layoutInfo.type, layoutInfo.endKey)));
                }
                layoutSets.Add((int) mode, layoutSet);
            }

            var soloLayoutInfo = new LayoutInfo(0xBBEEEFBAL, 0, 0.0, 0, 0, LayoutType.normal, new long[] { 0xBBEEEFBAL });
            var soloLayout = new Layout(soloLayoutInfo, englishPositions(soloLayoutInfo.key), englishPositions(soloLayoutInfo.endKey));
            layoutSets.Add((int) GameMode.attract, new List<Layout>() { soloLayout });

            var soloLayoutInfo1 = new LayoutInfo(0, 0x00010000L, 0.0, 0, 0, LayoutType.normal, new long[] { 0x00010000L });
            var soloLayout1 = new Layout(soloLayoutInfo1, englishPositions(soloLayoutInfo1.key), englishPositions(soloLayoutInfo1.endKey));
            layoutSets.Add((int) GameMode.none, new List<Layout>() { soloLayout1 });
        }


        public int NumLayouts(GameMode mode) {
            return layoutSets[(int)mode].Count;
        }

        /// <summary>
        /// Only a missing mode falls back to the first expert layout. An index outside an existing
        /// mode's list still throws ArgumentOutOfRangeException.
        /// </summary>
        public Layout LoadLayout(GameMode mode, int index) {
            try {
                return layoutSets[(int) mode][index];
            } catch (KeyNotFoundException) {
                return LoadLayout(GameMode.expert, 0);
            }
        }

        /// <summary>
        /// Every layout type maps through the same 33-hole board, so type does not change the
        /// result.
        /// </summary>
        static Dictionary<Position, bool> Positions(LayoutType type, long key) {
            return englishPositions(key);
        }

        static Dictionary<Position, bool> englishPositions(long key) {
            return positionsForBoard(board, numHoles, key);
        }

        static Dictionary<Position, bool> positionsForBoard(int[,] board, int numHoles, long key) {
            var positions = new Dictionary<Position, bool>(numHoles, new Position.Comparer());
            for (int i = 0; i < numHoles; i++) {
                // Entry i of board pairs with bit numHoles-1-i, so the first listed hole is bit 32
                // and the last is bit 0. A key of 1L << 32 marks only (-1,3), and a key of 1 marks
                // only (1,-3).
                positions.Add(new Position(board[i,0], board[i,1]), ((key & (1L << (numHoles-1-i))) != 0) ? true : false);
            }
            return positions;
        }

        public static void getSolutionJumps(LayoutInfo layoutInfo, out Position[] jumpPositions, out Position[] jumpDestinations) {
            // Consecutive boards form one jump each, so n boards give n-1 jumps. bestSolution
            // needs at least one entry, or the array creation throws.
            int count = layoutInfo.bestSolution.Length - 1;
            jumpPositions = new Position[count];
            jumpDestinations = new Position[count];

            for (int i = 0; i < count; i++) {
                long oldBoard = layoutInfo.bestSolution[i];
                long newBoard = layoutInfo.bestSolution[i+1];
                long removedMask = oldBoard ^ newBoard;
                // The XOR marks every hole that changed. The changed bits still set in the new
                // board are holes that became filled, and Single demands exactly one.
                long toMask = newBoard & removedMask;
                var toPos = Positions(layoutInfo.type,toMask).Single(kvp => kvp.Value).Key;
                long fromMask = oldBoard & removedMask;
                // Two holes empty in a jump, and the one beside the destination is passed over.
                // The emptied hole not adjacent to toPos is therefore taken as the start, and
                // Single throws unless exactly one qualifies.
                var fromPos = Positions(layoutInfo.type,fromMask).Single(kvp => kvp.Value && !isAdjacent(kvp.Key, toPos)).Key;

                jumpPositions[i] = fromPos;
                jumpDestinations[i] = toPos;
            }
        }

        static bool isAdjacent(Position pos1, Position pos2) {
            // Adjacent means exactly one step along any of GameState.moveDirections.
            foreach (var dir in GameState.moveDirections) {
                if (pos1.Offset(dir.dx, dir.dy) == pos2) return true;
            }
            return false;
        }

        private const int numHoles = 33;
        static int[,] board = new int[numHoles,2] {{-1,3},{0,3},{1,3},
            {-1,2},{0,2},{1,2},
            {-3,1},{-2,1},{-1,1},{0,1},{1,1},{2,1},{3,1},
            {-3,0},{-2,0},{-1,0},{0,0},{1,0},{2,0},{3,0},
            {-3,-1},{-2,-1},{-1,-1},{0,-1},{1,-1},{2,-1},{3,-1},
            {-1,-2},{0,-2},{1,-2},
            {-1,-3},{0,-3},{1,-3}
            };
    }
}
