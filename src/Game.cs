/*
 * Starts in a loading phase, in which each Update steps the loading screen until it hands back a
 * Loader, then builds the event queue, game state and gui from that Loader and starts the music.
 * From then on each frame updates the gui with the event queue, then the game state, then the
 * sounds. It draws the game state before the gui. An ExitException thrown by any of these updates
 * ends the game.
 */
using Microsoft.Xna.Framework;

namespace solitaire
{
    /// <summary>
    /// The game: the loading screen steps the Loader, which then hands its assets to the game state and the gui.
    /// </summary>
    class Game : Microsoft.Xna.Framework.Game
    {
        readonly GraphicsDeviceManager graphics;
        LoadingScreen loadingScreen;
        Loader loader;
        internal EventQueue eventQueue;
        GameState gameState;
        Gui gui;

        public Game()
        {
            graphics = new GraphicsDeviceManager(this);
            // The layouts and the gui assume 1280 pixels across.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            loadingScreen = new LoadingScreen(Content, GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
            // A null gui marks the loading phase, since it is set only once the Loader is ready,
            // so both Update and Draw branch on it.
            if (gui == null) {
                loader = loadingScreen.Update(gameTime);
                if (loader != null) {
                    eventQueue = new EventQueue();
                    gameState = new GameState(graphics, loader, eventQueue);
                    gui = new Gui(GraphicsDevice, loader, gameState);
                    loader.sounds.StartMusic();
                }
            } else {
                try {
                    gui.Update(gameTime, eventQueue);
                    gameState.Update(gameTime);
                    loader.sounds.Update();
                } catch (ExitException) {
                    Exit();
                }
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            if (gui == null) {
                loadingScreen.Draw();
            } else {
                gameState.Draw(GraphicsDevice);
                gui.Draw(GraphicsDevice);
            }
            base.Draw(gameTime);
        }
    }
}
