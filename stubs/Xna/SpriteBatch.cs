// Stand-in for XNA Framework 3.1: sprites and fonts. Sprites draw nothing; DrawString records the text
// of the frame, which FrameText prints to the terminal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        AlphaBlend
    }

    public enum SpriteSortMode
    {
        Deferred
    }

    public enum SaveStateMode
    {
        SaveState
    }

    /// <summary> A font whose every character takes the same advance. </summary>
    public class SpriteFont
    {
        [JsonProperty] public int LineSpacing { get; private set; }
        [JsonProperty("characterWidth")] int characterWidth { get; set; }

        public float Spacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = lines.Max(line => line.Length);
            float width = (longest == 0) ? 0 : longest * characterWidth + (longest - 1) * Spacing;
            return new Vector2(width, lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch
    {
        public GraphicsDevice GraphicsDevice { get; private set; }

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            FrameText.Add(text, (int)position.X, (int)position.Y, (int)spriteFont.MeasureString(text).X);
        }
    }

    /// <summary>
    /// The text of a frame, printed when it differs from the last one printed: rows by y, strings placed
    /// by x (strings that touch are joined), a string drawn again at the same place counted once.
    /// </summary>
    static class FrameText
    {
        const int rowHeight = 8;

        struct Item
        {
            public string text;
            public int x, y, width;
        }

        static readonly List<Item> items = new List<Item>();
        static string printed = "";

        /// <summary> The text of the last frame drawn. </summary>
        internal static string Last { get; private set; } = "";

        internal static void Add(string text, int x, int y, int width)
        {
            Item item = new Item { text = text, x = x, y = y, width = width };
            if (!items.Any(i => i.text == text && i.x == x && i.y == y))
                items.Add(item);
        }

        static string compose()
        {
            StringBuilder frame = new StringBuilder();
            List<Item> sorted = items.OrderBy(i => i.y).ToList();
            for (int start = 0; start < sorted.Count; ) {
                int end = start;
                while (end < sorted.Count && sorted[end].y - sorted[start].y <= rowHeight)
                    end++;
                StringBuilder row = new StringBuilder();
                int rowEnd = 0;
                foreach (Item item in sorted.GetRange(start, end - start).OrderBy(i => i.x)) {
                    if (row.Length > 0 && item.x - rowEnd > 2)
                        row.Append("  ");
                    row.Append(item.text);
                    rowEnd = item.x + item.width;
                }
                frame.AppendLine(row.ToString().TrimEnd());
                start = end;
            }
            return frame.ToString();
        }

        internal static void EndFrame()
        {
            Last = compose();
            items.Clear();
            if (Last != printed) {
                printed = Last;
                Console.Out.Write(Console.IsOutputRedirected ? Last + new string('-', 40) + "\n" : "\u001b[H\u001b[2J" + Last);
                Console.Out.Flush();
            }
        }
    }
}
