/*
 * Checks the game's content through the classes that load it, all sharing one solitaire.Game.
 * Every tutorial, puzzle and expert layout is auto-solved by applying the solver's events to a
 * BoardState, as GameState does. The English translations are checked against ids gathered from
 * code, pages and sprite-sheet lists. A particle system's lifetime and capacity are timed with
 * half-second steps, and models with and without an animator are asked to start an animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Particles;
using solitaire;
using solitaire.gui;
using Xunit;

namespace Pegzo.Tests
{
    /// <summary> The content the game loads, checked through the classes that use it. </summary>
    public class ContentTests
    {
        /// <summary>
        /// One game instance is shared by every test in this class.
        /// </summary>
        static readonly solitaire.Game game = new solitaire.Game();

        [Fact]
        public void AutoSolveReachesEveryEndInMinMovesWithMaxSweep()
        {
            var layouts = new LayoutLibrary(game.Content);
            // Each solver Update is given a one-second step.
            var second = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1), TimeSpan.Zero);
            Assert.Equal(8 * PuzzleConfig.numLayoutsPerBoard, layouts.NumLayouts(GameMode.puzzle));
            // Tutorial layout 0 must start with exactly three pegs.
            Assert.Equal(3, layouts.LoadLayout(GameMode.tutorial, 0).startPositions.Count(p => p.Value));
            foreach (GameMode mode in new[] { GameMode.tutorial, GameMode.puzzle, GameMode.expert }) {
                for (int i = 0; i < layouts.NumLayouts(mode); i++) {
                    Layout layout = layouts.LoadLayout(mode, i);
                    var board = new BoardState(layout);
                    var solver = new LayoutSolver(layout, board, false);
                    var events = new EventQueue();
                    // The solver's events, handled as GameState handles them.
                    for (int frame = 0; frame < 1000 && board.CanMove(); frame++) {
                        solver.Update(second, events);
                        while (events.HasEvents()) {
                            Event e = events.PopEvent();
                            // Single requires each event's flag to match exactly one move
                            // direction and throws otherwise.
                            var md = GameState.moveDirections.Single(d => d.dir == e.flag);
                            if (e.function == Func.cursor) {
                                board.MoveSelection(md.dx, md.dy);
                            } else {
                                // Cursor events only move the selection. Every other event must be
                                // a valid jump, and the message names the mode and index of the
                                // failing layout.
                                Assert.True(board.IsValidMove(md.dx, md.dy), mode + " " + i);
                                board.DoMove(board.CreateMove(md.dx, md.dy));
                            }
                        }
                    }
                    // The solver must finish the layout in its recorded minimum number of moves,
                    // with its recorded best sweep length.
                    Assert.True(board.Suceeded(), mode + " " + i);
                    Assert.Equal(layout.info.minMoves, board.NumMoves);
                    Assert.Equal(layout.info.maxSweep, board.BestSweepLength);
                }
            }
        }

        [Fact]
        public void EveryIdThePagesAndTheCodeTranslateHasAText()
        {
            var translations = game.Content.Load<Dictionary<string, string>>(@"gui\en");
            var pages = game.Content.Load<Dictionary<string, PageInfo>>(@"gui\gui");
            // Ids looked up in code; the lists and pages below add to them.
            var ids = new List<string> {
                "AContinue", "ASelect", "BackB", "UndoB", "DoneB", "NumMoves", "PersonalBest", "BestPossible", "SweepLength",
                "Rating", "Target", "Locked", "World", "Puzzle", "Peg", "Team", "ToUnlockWorldSolveX", "NeedSolvePrevious",
                "ToUnlockPegSolveX", "ToUnlockPegGet3StarsOnX", "ToUnlockPegGet4StarsOnX", "PegUnlockedMsg", "TeamUnlockedMsg",
                "WorldUnlockedMsg", "WellDonePerfect", "WellDoneComplete", "WellDoneIncomplete", "StartFunction", "LStickFunction",
                "BFunction", "RStickFunction", "IfStuckUseB", "JumpWithRight", "SelectWithLeft", "JumpPegLeft", "SelectRightPeg" };
            // Every board and peg name in the two sprite-sheet lists needs a text too.
            ids.AddRange(game.Content.Load<PipelineObjects.SpriteSheet>(@"models\boards\list").orderedNames);
            ids.AddRange(game.Content.Load<PipelineObjects.SpriteSheet>(@"models\pegs\list").orderedNames);
            // Menu, logo and options-editor pages add their link ids. An options editor also adds
            // its own id, and any page adds a non-empty message.
            foreach (PageInfo page in pages.Values) {
                if (page.type == PageType.menu || page.type == PageType.logo || page.type == PageType.optionsEditor)
                    ids.AddRange(page.links);
                if (page.type == PageType.optionsEditor)
                    ids.Add(page.id);
                if (page.message != "")
                    ids.Add(page.message);
            }
            // Asserting on the missing ids makes a failure list them.
            Assert.Empty(ids.Where(id => !translations.ContainsKey(id)));
        }

        [Fact]
        public void ParticlesLiveForTheirSettingsDuration()
        {
            // The game is ticked once before its GraphicsDevice is handed to the particle system.
            game.Tick();
            var particles = new ParticleSystem(game.GraphicsDevice, game.Content, @"particles\peg-appear");
            var halfSecond = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5), TimeSpan.Zero);
            particles.AddParticle(Vector3.Zero, Vector3.Zero);
            particles.AddParticle(Vector3.Zero, Vector3.Zero);
            particles.Update(halfSecond);
            particles.AddParticle(Vector3.Zero, Vector3.Zero);
            // Traced with a one-second life: the first two particles are 0.5 s old and the third
            // is new, so three are active. After the next step the first two reach 1 s and die
            // while the third is 0.5 s old. After one more step the third dies too.
            Assert.Equal(3, particles.ActiveCount);
            particles.Update(halfSecond);
            Assert.Equal(1, particles.ActiveCount);
            particles.Update(halfSecond);
            Assert.Equal(0, particles.ActiveCount);

            // 1000 additions leave 300 active, so the system holds at most 300 particles.
            for (int i = 0; i < 1000; i++)
                particles.AddParticle(Vector3.Zero, Vector3.Zero);
            Assert.Equal(300, particles.ActiveCount);
        }

        [Fact]
        public void ModelsStartTheirAnimationsWithOrWithoutAnAnimator()
        {
            // The sky is a plain model: it has no clip to start.
            GameModel sky = GameModel.Create(game.Content.Load<Model>(@"models\boards\sky"));
            Assert.False(sky.StartAnimation("idle"));

            // The peg model has an "idle" clip. SetAnimationProgress(1) is only required not to
            // throw.
            GameModel peg = GameModel.Create(game.Content.Load<Model>(@"models\pegs\animations\peg"));
            Assert.True(peg.StartAnimation("idle"));
            peg.SetAnimationProgress(1);
        }
    }
}
