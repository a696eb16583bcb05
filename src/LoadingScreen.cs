/*
 * Runs a Loader step by step behind a two-stage loading display. Each Update advances the loader's
 * enumerator once and hands back the Loader only when the enumerator is exhausted. Draw reads the
 * enumerator's current value as a 0-1 fraction. It shows a logo screen first and then a page with
 * a progress bar. Controller activity lets the progress page appear earlier.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace solitaire
{
    class LoadingScreen
    {
        Loader loader;
        SpriteBatch sb;
        IEnumerator<float> enumerator;
        Texture2D barTex, logoTex, pageTex;
        Vector2 pageTexPos, logoTexPos;
        Rectangle loadingBarPos, screenRect;

        PlayerIndex[] players = new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
        /// <summary>
        /// Last seen gamepad packet number per player. Zero means no reading yet, so the first
        /// reading is never taken as input.
        /// </summary>
        int[] packetNumber = new int[4];
        bool skippedFirst;

        public LoadingScreen(ContentManager content, GraphicsDevice gd)
        { 
            this.loader = new Loader(content, gd);
            this.sb = new SpriteBatch(gd);
            this.enumerator = loader.GetEnumerator();

            logoTex = content.Load<Texture2D>(@"gui\sprites\logo-screen");
            pageTex = content.Load<Texture2D>(@"gui\sprites\loading-screen");
            // A 1x1 white pixel, stretched and tinted to draw the bar rectangles.
            barTex = new Texture2D(gd, 1, 1);

            uint[] white = { uint.MaxValue };
            barTex.SetData(white);

            PresentationParameters pp = gd.PresentationParameters;
            screenRect = new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
            pageTexPos = new Vector2(screenRect.Center.X - pageTex.Width/2, screenRect.Center.Y - pageTex.Height/2);
            logoTexPos = new Vector2(screenRect.Center.X - logoTex.Width / 2, screenRect.Center.Y - logoTex.Height / 2);
            loadingBarPos.Width = 400;
            loadingBarPos.Height = 20;
            // The bar is centred horizontally in the page texture at 440 pixels from its top, then
            // shifted by the page's screen position.
            loadingBarPos.X = pageTex.Width/2 - loadingBarPos.Width/2;
            loadingBarPos.Y = 440;
            loadingBarPos.Offset((int)pageTexPos.X, (int)pageTexPos.Y);
        }

        public Loader Update(GameTime gameTime)
        {
            if (!skippedFirst && aButtonWasPressed())
            {
                skippedFirst = true;
            }
            bool stepped = enumerator.MoveNext();
            // One loading step runs per frame. Null means loading is still in progress.
            return stepped ? null : loader;
        }

        /// <summary>
        /// Any change in a pad's packet number after its first reading counts, so any controller
        /// input triggers this, not only the A button.
        /// </summary>
        private bool aButtonWasPressed()
        {
            for (int id = 0; id < players.Length; ++id)
            {
                int pktNum = GamePad.GetState(players[id]).PacketNumber;
                if (packetNumber[id] != 0 && packetNumber[id] != pktNum) return true;
                packetNumber[id] = pktNum;
            }
            return false;
        }

        private Color topLeftPixelColour(Texture2D tex)
        {
            // The GetData call overwrites the Magenta value with the texture's top-left pixel.
            Color[] colour = { Color.Magenta };
            tex.GetData(0, new Rectangle(0, 0, 1, 1), colour, 0, 1);
            return colour[0];
        }

        public void Draw()
        {
            float percent = enumerator.Current;
            // The progress page appears once loading passes 25 percent, or 10 percent after
            // controller input.
            bool isMainPage = (percent > 0.25f) || (skippedFirst && percent > 0.10f);
            // Clearing to the texture's corner colour makes the screen around the centred image
            // match its edge.
            Color background = topLeftPixelColour(isMainPage ? pageTex : logoTex);
            Color BARYELLOW = new Color(204, 255, 1);
            Color BARGREEN = new Color(80, 134, 26);
            const int BARBOXEXPAND = 2;

            sb.GraphicsDevice.Clear(background);

            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            if (isMainPage)
            {
                sb.Draw(pageTex, pageTexPos, Color.White);

                Rectangle borderWithExpand = loadingBarPos;
                // Growing the border by 2 on each side gives a 404x24 green frame behind the
                // 400x20 bar.
                borderWithExpand.Inflate(BARBOXEXPAND, BARBOXEXPAND);
                sb.Draw(barTex, borderWithExpand, BARGREEN);

                Rectangle progressBarPos = loadingBarPos;
                // At 0.5 progress the yellow fill is 200 of the 400 pixels wide.
                progressBarPos.Width = (int)(loadingBarPos.Width * percent);
                sb.Draw(barTex, progressBarPos, BARYELLOW);
            }
            else
            {
                sb.Draw(logoTex, logoTexPos, Color.White);
            }

            sb.End();
        }
    }
}
