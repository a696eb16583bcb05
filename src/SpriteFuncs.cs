/*
 * Draws text, inline icons and sprites from one sprite sheet into a SpriteBatch, placed inside a
 * rectangle by horizontal and vertical alignment. Text may embed icon names in braces such as
 * {name}; those pieces are measured and drawn as sprite-sheet rectangles, and the rest is drawn
 * with the font. Single-line calls funnel into AlignStrings, which measures every piece, aligns
 * the whole run and draws it left to right. FlowString first wraps text with breakLines, then runs
 * each line through AlignStrings. Split strings, one-font arrays and wrapped lines are cached per
 * object, and all drawing needs the batch already begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace solitaire
{
    class SpriteFuncs
    {
        public readonly PipelineObjects.SpriteSheet spriteSheet;
        SpriteBatch sb;

        public SpriteFuncs(PipelineObjects.SpriteSheet spriteSheet, SpriteBatch sb) {
            this.spriteSheet = spriteSheet;
            this.sb = sb;

            var list = new List<string>();
            // Prebuilt strings "0" to "34" let AlignStatString show small stats without formatting
            // a new string on each call.
            for (int i=0; i < 35; ++i) list.Add(i.ToString());
            statNumbers = list.ToArray();
        }

        public Rectangle SourceRect(string spriteName) {
            return spriteSheet.SourceRectangle(spriteName);
        }

        public int SpriteHeight(string spriteName) {
            return SourceRect(spriteName).Height;
        }

        /// <summary>
        /// A zero-size rectangle turns the container into an anchor point: centre puts the content
        /// half its width left of X, and right puts it fully left. With container X=100, Width=200
        /// and contentW=40, centre gives 100+160/2 = 180. Odd leftovers round down through integer
        /// division.
        /// </summary>
        public Vector2 Align(int contentW, int contentH, Rectangle container, HAlignment halign, VAlignment valign) {
            int x,y;
            switch (halign) {
            case HAlignment.left: x = container.X; break;
            case HAlignment.centre: x = container.X + (container.Width - contentW)/2; break;
            case HAlignment.right: x = container.X + container.Width - contentW; break;
            default: x = container.X; break;
            }
			switch (valign) {
            case VAlignment.top: y = container.Y; break;
            case VAlignment.middle: y = container.Y + (container.Height - contentH)/2; break;
            case VAlignment.bottom: y = container.Y + container.Height - contentH; break;
            default: y = container.Y; break;
            }
            return new Vector2(x,y);
        }

        /// <summary>
        /// Keyed by text, font and width. Entries are never removed, so each distinct combination
        /// is wrapped once for the life of this object.
        /// </summary>
        readonly Dictionary<BreakParams, BrokenText> lineCache = new Dictionary<BreakParams, BrokenText>(new BreakParamsComparer());

        readonly Dictionary<string,string[]> stringCache = new Dictionary<string,string[]>();
        readonly Dictionary<SpriteFont, SpriteFont[]> fontCache = new Dictionary<SpriteFont, SpriteFont[]>();

        /// <summary>
        /// The capture group makes Regex.Split keep the icon tokens: "Press {a} now" splits into
        /// "Press ", "{a}" and " now". A leading icon yields an empty first piece.
        /// </summary>
        readonly Regex iconRe = new Regex(@"({[-\w]+?})");
        /// <summary>
        /// Also splits on runs of whitespace, kept as their own pieces so breakLines can see spaces
        /// and newlines. Empty pieces from the split are skipped there.
        /// </summary>
        readonly Regex wordRe = new Regex(@"(\s+)|({[-\w]+?})");

        /// <summary>
        /// Shared scratch array that every AlignStatString call overwrites.
        /// </summary>
        readonly string[] statStrings = new string[] { "", "", "" };
        readonly string[] statNumbers;

        public int AlignStringBordered(string text, SpriteFont[] fontPair, Color colour, HAlignment halign, VAlignment valign, int x, int y) {
            return AlignStringBordered(text, fontPair, colour, halign, valign, new Rectangle(x, y, 0, 0));
        }

        /// <summary>
        /// Draws the text twice in the same place: first in black with fontPair[0] as the border,
        /// then in colour with fontPair[1] on top. The returned height comes from the second pass.
        /// </summary>
        public int AlignStringBordered(string text, SpriteFont[] fontPair, Color colour, HAlignment halign, VAlignment valign, Rectangle rect) {
            AlignString(text, fontPair[0], Color.Black, halign, valign, rect);
            return AlignString(text, fontPair[1], colour, halign, valign, rect);
        }

        public int AlignString(string text, SpriteFont font, Color colour, HAlignment halign, VAlignment valign, int x, int y) {
            return AlignString(text, font, colour, halign, valign, new Rectangle(x, y, 0, 0));
        }

        public int AlignString(string text, SpriteFont font, Color colour, HAlignment halign, VAlignment valign, Rectangle rect) {
            string[] strings;
            if (!stringCache.TryGetValue(text, out strings)) {
                strings = iconRe.Split(text);
                stringCache.Add(text, strings);
            }
            SpriteFont[] fonts;
            if (!fontCache.TryGetValue(font, out fonts)) {
                fonts = new SpriteFont[] { font };
                fontCache.Add(font, fonts);
            }
            return AlignStrings(strings, fonts, colour, halign, valign, rect);
        }

        public int AlignStrings(string[] strings, SpriteFont[] fonts, Color colour, HAlignment halign, VAlignment valign, int x, int y) {
            return AlignStrings(strings, fonts, colour, halign, valign, new Rectangle(x, y, 0, 0));
        }

        public int AlignStatString(string label, string sep, int stat, SpriteFont[] fonts, Color colour, HAlignment halign, VAlignment valign, int x, int y) {
            statStrings[0] = label;
            statStrings[1] = sep;
            // Stats below 35 reuse statNumbers, and larger ones are formatted fresh. With three
            // fonts, the label, separator and number each get their own font.
            statStrings[2] = (stat < statNumbers.Length) ? statNumbers[stat]: stat.ToString();
            return AlignStrings(statStrings, fonts, colour, halign, valign, new Rectangle(x, y, 0, 0));
        }

        class BrokenText {
            public int totalHeight;
            public SpriteFont[] fonts;
            public readonly List<string[]> lineWords = new List<string[]>();
            public readonly List<int> lineHeights = new List<int>();
        }

        struct BreakParams {
            public string text;
            public SpriteFont font;
            public int width;
        }

        class BreakParamsComparer : IEqualityComparer<BreakParams> {
            public bool Equals(BreakParams a, BreakParams b) {
                // SpriteFont is compared by reference, so two distinct font objects never share a
                // cache entry.
                return a.text == b.text && a.width == b.width && a.font == b.font;
            }
            public int GetHashCode(BreakParams p) {
                return p.text.GetHashCode() ^ p.font.GetHashCode() ^ p.width.GetHashCode();
            }
        }

        private bool isIconString(String s) {
            return s.StartsWith("{") && s.EndsWith("}");
        }

        /// <summary>
        /// Icon pieces are looked up with their braces, so sprite names in the sheet must include
        /// them. Text is measured by the font and truncated to whole pixels.
        /// </summary>
        private Rectangle measureItem(string item, SpriteFont font) {
            if (isIconString(item)) {
                return spriteSheet.SourceRectangle(item);
            } else {
                var dims = font.MeasureString(item);
                return new Rectangle(0, 0, (int)dims.X, (int)dims.Y);
            }        
        }

        /// <summary>
        /// The first pass measures every piece so the run can be aligned as one block from its
        /// total width and tallest height. The second pass draws each piece left to right in a
        /// column sharing rect's Y and Height, so valign places each piece within the row. Pieces
        /// past the end of fonts use fonts[0], and icons are drawn in white regardless of colour.
        /// Returns the tallest height.
        /// </summary>
        public int AlignStrings(string[] strings, SpriteFont[] fonts, Color colour, HAlignment halign, VAlignment valign, Rectangle rect) {
            int totalW = 0, maxH = 0;
            for (int i = 0; i < strings.Length; i++) {
                string text = strings[i];
                var font = (i < fonts.Length) ? fonts[i] : fonts[0];
                var dims = measureItem(text, font);
                totalW += dims.Width;
                maxH = Math.Max(maxH, dims.Height);
            }
            Vector2 pos = Align(totalW, maxH, rect, halign, valign);
            for (int i = 0; i < strings.Length; i++) {
                string text = strings[i];
                var font = (i < fonts.Length) ? fonts[i] : fonts[0];
                var strRect = new Rectangle((int) pos.X, rect.Y, 0, rect.Height);
                var dims = measureItem(text, font);
                if (isIconString(text)) {
                    AlignSprite(dims, HAlignment.left, valign, strRect, Color.White);
                } else {
                    var pos2 = Align(dims.Width, dims.Height, strRect, HAlignment.left, valign);
                    pos2.X = pos.X;  //just in case there's a line for unicode chars
                    sb.DrawString(font, text, pos2, colour);
                }
                pos.X += dims.Width;
            }
            return maxH;
        }

        /// <summary>
        /// Joins the collected pieces and re-splits them on icons, so each stored line has the
        /// shape AlignString produces. It then clears lineWords so the caller keeps filling the
        /// same list.
        /// </summary>
        private void addLine(BrokenText bt, List<string> lineWords, int lineH) {
            string[] a = iconRe.Split(string.Join("", lineWords.ToArray()));
            bt.lineWords.Add(a);
            bt.lineHeights.Add(lineH);
            bt.totalHeight += lineH;
            lineWords.Clear();
        }

        /// <summary>
        /// Greedy wrapping adds pieces until the next one would pass rect.Width, then closes the
        /// line. A space that causes the overflow is dropped, but spaces before a later overflow
        /// stay on the line and count toward its aligned width. A piece wider than rect.Width on an
        /// empty line first closes an empty, zero-height line, then stands alone.
        /// </summary>
        private BrokenText breakLines(string text, SpriteFont font, Rectangle rect) {
            var bp = new BreakParams() { text = text, font = font, width = rect.Width }; //not including height, since we only move on to the next line when we exceed the width
            BrokenText bt;
            if (lineCache.TryGetValue(bp, out bt)) return bt;
            bt = new BrokenText();

            string[] eachWord = wordRe.Split(text);
            int x = 0, yextent = 0;
            var lineWords = new List<string>();
            foreach (string s in eachWord) {
                if (s.Length == 0) continue;
                var dims= measureItem(s, font);
                // Each newline in a whitespace run closes a line, and the rest of the run is
                // dropped. For "a\n\nb" the run closes "a" and then an empty line, both with the
                // height of "a", because yextent resets only after the run.
                if (Char.IsWhiteSpace(s,0)) {
                    bool encounteredNewLine = false;
                    foreach (char c in s) {
                        if (c == '\n') {
                            addLine(bt, lineWords, yextent);
                            encounteredNewLine = true;
                        }
                    }
                    if (encounteredNewLine) {
                        x = yextent = 0;
                        continue;
                    }
                }
                if (x + dims.Width > rect.Width) {
                    addLine(bt, lineWords, yextent);
                    x = yextent = 0;  //force recalculation
                    if (Char.IsWhiteSpace(s,0)) continue;
                }
                x += dims.Width;
                yextent = Math.Max(yextent, dims.Height);
                lineWords.Add(s);
            }
            // The last line is always added, so empty text still yields one line of height 0.
            addLine(bt, lineWords, yextent);
            bt.fonts = new SpriteFont[] { font };
            lineCache.Add(bp, bt);
            return bt;
        }

        /// <summary>
        /// Only the Y from Align is used, to place the whole block of totalHeight in rect; each
        /// line then gets its own height and is aligned horizontally by AlignStrings. Lines are not
        /// clipped to rect's height.
        /// </summary>
        public int FlowString(string text, SpriteFont font, Color colour, HAlignment halign, VAlignment valign, Rectangle rect) {
            var bt = breakLines(text, font, rect);
            var r = rect;
            r.Y = (int) Align(0, bt.totalHeight, rect, halign, valign).Y;
            for (int i=0; i < bt.lineWords.Count; ++i) {
                r.Height = bt.lineHeights[i];
                AlignStrings(bt.lineWords[i], bt.fonts, colour, halign, valign, r);
                r.Y += r.Height;
            }
            return bt.totalHeight;
        }

        public int FlowStringBordered(string text, SpriteFont[] fontPair, Color colour, HAlignment halign, VAlignment valign, Rectangle rect) {
            FlowString(text, fontPair[0], Color.Black, halign, valign, rect);
            return FlowString(text, fontPair[1], colour, halign, valign, rect);
        }

        public int AlignSprite(string spriteName, HAlignment halign, VAlignment valign, int x, int y, Color colour) {
            return AlignSprite(SourceRect(spriteName), halign, valign, x, y, colour);
        }

        public int AlignSprite(string spriteName, HAlignment halign, VAlignment valign, Rectangle rect, Color colour) {
            return AlignSprite(SourceRect(spriteName), halign, valign, rect, colour);
        }

        public int AlignSprite(Rectangle sourceRect, HAlignment halign, VAlignment valign, int x, int y, Color colour) {
            return AlignSprite(sourceRect, halign, valign, new Rectangle(x, y, 0, 0), colour);
        }

        public int AlignSprite(Rectangle sourceRect, HAlignment halign, VAlignment valign, Rectangle rect, Color colour) {
            Vector2 pos = Align(sourceRect.Width, sourceRect.Height, rect, halign, valign);
            sb.Draw(spriteSheet.Texture, pos, sourceRect, colour);
            return sourceRect.Height;
        }

        /// <summary>
        /// Cross-fades two sprites at the same anchor. blend 1 draws only the first and 0 only the
        /// second, while 0.3 draws the first at alpha 0.3 and then the second at 0.7 over it.
        /// </summary>
        public void AlignSpriteBlend(Rectangle sourceRect1, Rectangle sourceRect2, float blend, HAlignment halign, VAlignment valign, int x, int y) {
            if (blend > 0) AlignSprite(sourceRect1, halign, valign, x, y, new Color(Color.White, blend));
            if (blend < 1) AlignSprite(sourceRect2, halign, valign, x, y, new Color(Color.White, 1-blend));
        }

        /// <summary>
        /// Nine-slice stretch: corners of cw2 by ch2 keep their size, while the edges and centre
        /// stretch to fill destRect. A 20x20 source gives 9x9 corners and a 2-pixel middle strip
        /// stretched to destRect.Width-18. destRect must be at least 2*cw2 wide and 2*ch2 tall to
        /// keep the middle sizes non-negative.
        /// </summary>
        public void ExpandSprite(Rectangle sourceRect, Rectangle destRect) {
            var srcRect = sourceRect;
            var dstRect = destRect;
            int cw2 = sourceRect.Width/2 - 1;
            int ch2 = sourceRect.Height/2 - 1;
            srcRect.Width = dstRect.Width = cw2;
            srcRect.Height = dstRect.Height = ch2;

            // Draws the top-left, top-right, bottom-right and bottom-left corners, then the bottom
            // edge, top edge, centre, left edge and right edge. Each step moves only the fields
            // that change.
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.X = destRect.X + destRect.Width - cw2;
            srcRect.X = sourceRect.X + sourceRect.Width - cw2;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.Y = destRect.Y + destRect.Height - ch2;
            srcRect.Y = sourceRect.Y + sourceRect.Height - ch2;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.X = destRect.X;
            srcRect.X = sourceRect.X;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.X = destRect.X + cw2;
            srcRect.X = sourceRect.X + cw2;
            dstRect.Width = destRect.Width - 2*cw2;
            srcRect.Width = sourceRect.Width - 2*cw2;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.Y = destRect.Y;
            srcRect.Y = sourceRect.Y;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.Y = destRect.Y + ch2;
            srcRect.Y = sourceRect.Y + ch2;
            dstRect.Height = destRect.Height - 2*ch2;
            srcRect.Height = sourceRect.Height - 2*ch2;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.X = destRect.X;
            srcRect.X = sourceRect.X;
            dstRect.Width = srcRect.Width = cw2;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
            dstRect.X = destRect.X + destRect.Width - cw2;
            srcRect.X = sourceRect.X + sourceRect.Width - cw2;
            sb.Draw(spriteSheet.Texture, dstRect, srcRect, Color.White);
        }
    }
}
