// Stand-in for XNA Framework 3.1: the game loop. Run calls Initialize (which loads the content), then
// Update and Draw at a fixed 1/60 s step paced to real time, until Exit. Nothing is shown but the
// text that each frame draws (see FrameText).
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameTime
    {
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }

        public GameTime()
        {
        }

        internal GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime, TimeSpan elapsedRealTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
            ElapsedRealTime = elapsedRealTime;
        }
    }

    public class GraphicsDeviceManager
    {
        public int PreferredBackBufferWidth = 800;
        public int PreferredBackBufferHeight = 600;
        internal GraphicsDevice GraphicsDevice;

        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
        }
    }

    public class Game : IDisposable
    {
        /// <summary>
        /// TicksPerSecond / 60 truncates 10,000,000 / 60 to 166,666 ticks, one tick under XNA's
        /// default target step of 166,667.
        /// </summary>
        static readonly TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal GraphicsDeviceManager graphicsDeviceManager;
        readonly Stopwatch realClock = new Stopwatch();
        TimeSpan totalGameTime, lastRealTime;
        bool started, exiting;

        public ContentManager Content { get; private set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager.GraphicsDevice; }
        }

        public Game()
        {
            Content = new ContentManager();
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary> Runs one frame, starting the game first if it has not started. </summary>
        public void Tick()
        {
            if (!started) {
                started = true;
                graphicsDeviceManager.GraphicsDevice = new GraphicsDevice(
                    graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight);
                realClock.Start();
                Initialize();
            }
            TimeSpan realTime = realClock.Elapsed;
            GameTime gameTime = new GameTime(totalGameTime, step, realTime - lastRealTime);
            lastRealTime = realTime;
            Keyboard.NextFrame();
            Update(gameTime);
            Draw(gameTime);
            FrameText.EndFrame();
            totalGameTime += step;
        }

        public void Run()
        {
            Keyboard.ReadTerminal();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan nextFrame = TimeSpan.Zero;
            while (!exiting) {
                Tick();
                nextFrame += step;
                TimeSpan wait = nextFrame - clock.Elapsed;
                // When a frame runs late the schedule restarts from now, so game time falls behind
                // real time, whereas XNA's fixed step runs extra Updates to catch up.
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                else
                    nextFrame = clock.Elapsed;
            }
        }

        public void Exit()
        {
            exiting = true;
        }

        public void Dispose()
        {
        }
    }
}
