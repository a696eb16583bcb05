/*
 * Draws every menu and game overlay page with SpriteBatch and keeps the per-frame animation
 * counters those pages read. Update advances the counters for prompt slide-ins, the on-screen stat
 * bar, the selection pulse, the jiggles and the results scroll, based on the current page type and
 * the left stick. Draw opens the sprite batch and shader pass; doDraw then picks a page-specific
 * routine by PageInfo.type and layers the shared prompts, stat bar and fade overlays on top. List
 * pages share one layout routine, drawList, which takes per-list delegates for thumbnails,
 * captions and info panels. Text is drawn with paired fonts, a border face and then a plain face,
 * and formatted numbers and strings are cached so each frame builds fewer strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using PipelineObjects;

namespace solitaire
{
    using gui;

    /// <summary>
    /// Holds all loaded fonts, colours, sprite sheets and animation counters as instance state, so
    /// one renderer serves every page. The draw methods read the fonts and sheets set up in the
    /// constructor without null checks.
    /// </summary>
    class PageRenderer
    {
        // Dimensions, gui object sizes
        const int maxMenuVariants = 6;
        /// <summary>
        /// Number of frames a prompt or the stat bar takes to slide fully in or out; the slide
        /// counters run from 0 (hidden) to this value (shown).
        /// </summary>
        const int numPromptFrames = 10;
        /// <summary>
        /// Length of the selection pulse cycle in frames; pulseBlendAlpha maps it to a 1.0 → 0.5 →
        /// 1.0 ramp.
        /// </summary>
        const int pulsePeriodFrames = 90;
        /// <summary>
        /// Duration of the denied-action shake; drawAnimatedController also uses it as the lit part
        /// of its 60-frame cycle.
        /// </summary>
        const int numLockJiggleFrames = 30;
        /// <summary>
        /// Duration of the menu and list selection jiggles started by StartMenuAnimation and
        /// StartListAnimation.
        /// </summary>
        const int numJiggleFrames = 20;
        /// <summary>
        /// Horizontal inset of a thumbnail inside its list lozenge; drawOptions also uses this
        /// value as the number of volume slider segments (11).
        /// </summary>
        const int thumbOffsetX = 11;
        /// <summary>
        /// Vertical inset of a list thumbnail; drawPuzzleCaption also uses it to place the index
        /// number.
        /// </summary>
        const int thumbOffsetY = 9;

        // Fonts - Usage
        SpriteFont debugFont;
        /// <summary>
        /// Each SpriteFont[] here comes from loadBorderFont: element 0 is the border face and
        /// element 1 the plain face, and bordered text is drawn with both.
        /// </summary>
        SpriteFont[] fancy22, fancy14, fancy09;
        SpriteFont[] smallPlain;
        SpriteFont[] menuFont;
        SpriteFont[] messageTitleFont, messageFont;
        SpriteFont[] promptFont;
        SpriteFont[] osdFont, osdNumbersFont;
        SpriteFont[] tutorialFont;
        SpriteFont[] resultsFont;
        /// <summary>
        /// Jagged font tables indexed first by pass (0 border, 1 plain), then by the string slot
        /// they render.
        /// </summary>
        SpriteFont[][] osdStatFonts;
        SpriteFont[][] statPageFonts;
        SpriteFont[][] statStarFonts;
        SpriteFont[] listIndexFont, listTitleFont, listBodyFont;

        // Colors
        Color menuTextColour, menuTextSelectedColour;
        Color messageTextColour;
        Color promptTextColour;
        /// <summary>
        /// Tint used in place of Color.White for thumbnails and pegs that are not unlocked.
        /// </summary>
        Color lockedColour = new Color(128, 0, 128, 0);
        Color disabledTextColour;
        /// <summary>
        /// Main text colour, used by menu items, list titles, prompts and headings.
        /// </summary>
        Color highlightTextColour = new Color(253, 215, 2);
        Color osdTextColour;
        Color tutorialColor;
        Color resultsTextColour;
        /// <summary>
        /// Peg colour for each board name, looked up by drawPuzzleThumb.
        /// </summary>
        Dictionary<string, Color> boardColours;

        // Drawing helpers
        ContentManager content;
        SpriteBatch sb;
        Effect spriteEffect;
        /// <summary>
        /// Sprite helper wrapping the GUI sprite sheet and this SpriteBatch; every Align, Flow and
        /// Expand call goes through it and draws into the batch opened in Draw.
        /// </summary>
        SpriteFuncs sf;
        SpriteSheet pegThumbnails;
        SpriteSheet boardThumbnails;
        Dictionary<string, string> translations;
        /// <summary>
        /// Label for each puzzle layout index, built once in the constructor as the translated
        /// world name plus a 1-based number within that world.
        /// </summary>
        string[] puzzleLabels;
        /// <summary>
        /// Menu background sprite names indexed by item count; drawMenu reads
        /// menuVariants[items.Count], so a menu needs fewer than maxMenuVariants items.
        /// </summary>
        string[] menuVariants = new string[maxMenuVariants];

        // Universal screen items
        Texture2D whitePixelTexture;
        /// <summary>
        /// Centred GUI area: 80% of a 1280 or 1024 reference width and 576 pixels tall. minGuiRect
        /// has the same height but is always 819 wide and holds the message boxes.
        /// </summary>
        Rectangle guiRect;
        Rectangle minGuiRect;
        Rectangle screenRect;
        Point centre;
        /// <summary>
        /// Free-running frame counter; drawAnimatedController takes its stick wiggle and highlight
        /// timing from it.
        /// </summary>
        int frameCount;
        /// <summary>
        /// Slide counters for the back prompt, forward prompt and stat bar, each kept between 0 and
        /// numPromptFrames.
        /// </summary>
        int leftPromptFrame;
        int rightPromptFrame;
        int osdFrame;
        /// <summary>
        /// How far the results2 summary has scrolled, in pixels; it resets to 0 whenever another
        /// page type is shown.
        /// </summary>
        int scrollFrames;
        /// <summary>
        /// Index of the first visible list item; it is kept across frames so drawList only scrolls
        /// when the selection nears an edge.
        /// </summary>
        int scrollPos;
        /// <summary>
        /// Selection and page from the previous Update, compared to restart the pulse when either
        /// changes.
        /// </summary>
        int lastSelectedIndex;
        int pulseFrame;
        int lockJiggleFrame;
        int menuJiggleFrame;
        int listJiggleFrame;
        PageInfo lastPage;
        /// <summary>
        /// Prompt caption ids persist between frames. They are only rewritten while the prompt is
        /// wanted, so a prompt that is sliding out keeps the text it had.
        /// </summary>
        string forwardCaptionId = "ASelect";
        string backCaptionId = "BackB";
        /// <summary>
        /// Markup indexed by star rating 0 to 4, the number of full stars; drawStars handles
        /// negative (locked) ratings separately.
        /// </summary>
        string[] ratingStrings = new string[] {
            "{star-empty}{star-empty}{star-empty}{star-empty}",
            "{star-full}{star-empty}{star-empty}{star-empty}",
            "{star-full}{star-full}{star-empty}{star-empty}",
            "{star-full}{star-full}{star-full}{star-empty}",
            "{star-full}{star-full}{star-full}{star-full}"
        };
        /// <summary>
        /// Small-icon counterpart read by drawSmallStars, with the same 0 to 4 indexing.
        /// </summary>
        string[] smallRatingStrings = new string[] {
            "{star-empty-small}{star-empty-small}{star-empty-small}{star-empty-small}",
            "{star-full-small}{star-empty-small}{star-empty-small}{star-empty-small}",
            "{star-full-small}{star-full-small}{star-empty-small}{star-empty-small}",
            "{star-full-small}{star-full-small}{star-full-small}{star-empty-small}",
            "{star-full-small}{star-full-small}{star-full-small}{star-full-small}"
        };
        /// <summary>
        /// Reusable label/value arrays for the results page. The constructor fills the labels, and
        /// drawGameStats overwrites only the value slots each frame.
        /// </summary>
        string[] moveStats;
        string[] jumpStats;
        string[] starStats;
        /// <summary>
        /// Two-slot scratch array that drawPuzzleInfo refreshes each frame.
        /// </summary>
        string[] puzzleInfo = new string[] { "", "" };
        /// <summary>
        /// Memo tables for format(). An entry is added for each distinct input and none are
        /// removed, so repeated frames reuse the same string objects.
        /// </summary>
        Dictionary<FormatParams, string> formatCache = new Dictionary<FormatParams, string>(new FormatParamsComparer());
        Dictionary<int, string> intCache = new Dictionary<int, string>();

        /// <summary>
        /// Dictionary key pairing a format string with its single argument.
        /// </summary>
        struct FormatParams
        {
            public string format;
            public string param1;
        }
        /// <summary>
        /// Value comparer for FormatParams keys: two keys are equal when both strings match, and
        /// the hash is the XOR of the two string hashes.
        /// </summary>
        class FormatParamsComparer : IEqualityComparer<FormatParams>
        {
            public bool Equals(FormatParams a, FormatParams b)
            {
                return a.format == b.format && a.param1 == b.param1;
            }
            public int GetHashCode(FormatParams p)
            {
                // Calls GetHashCode on both fields, so both must be non-null whenever a key is
                // looked up.
                return p.format.GetHashCode() ^ p.param1.GetHashCode();
            }
        }

        // Font loading
        void loadFonts(ContentManager content)
        {
            // Loads each face as a [border, plain] pair; the role aliases below share these arrays
            // instead of loading new ones.
            smallPlain = loadBorderFont(content, @"gui\fonts\boris-16", 0);
            debugFont = content.Load<SpriteFont>(@"gui\fonts\debug");

            fancy22 = loadBorderFont(content, @"gui\fonts\dylan-22", 0);
            fancy14 = loadBorderFont(content, @"gui\fonts\dylan-14", 0);
            fancy09 = loadBorderFont(content, @"gui\fonts\dylan-09", 0);

            // Role aliases. Several roles point at the same array, so changing one face changes
            // every role that aliases it.
            resultsFont = fancy22;
            menuFont = smallPlain;
            messageFont = smallPlain;
            messageTitleFont = fancy22;
            promptFont = smallPlain;
            osdFont = fancy14;
            osdNumbersFont = fancy22;
            tutorialFont = smallPlain;
            listIndexFont = fancy09;
            listTitleFont = fancy14;
            listBodyFont = fancy22;

            // Menu and prompt text use the highlight yellow, disabled text is gray and the other
            // roles are white.
            menuTextColour = highlightTextColour;
            menuTextSelectedColour = Color.White;
            resultsTextColour = Color.White;
            messageTextColour = Color.White;
            promptTextColour = highlightTextColour;
            disabledTextColour = Color.Gray;
            osdTextColour = Color.White;
            tutorialColor = Color.White;

            // Row 0 holds border faces and row 1 plain faces. drawOsd draws each stat with row 0
            // in black and then row 1 in osdTextColour on top, which gives outlined text. Each row
            // has three fonts, the last one from the numbers face.
            osdStatFonts = new SpriteFont[][]
            {
                new SpriteFont[] {osdFont[0], osdFont[0], osdNumbersFont[0] },
                new SpriteFont[] {osdFont[1], osdFont[1], osdNumbersFont[1] }
            };
        }

        /// <summary>
        /// Loads name-border and then name, so index 0 is always the border face. Both fonts get
        /// the given spacing reduced by 6, so a spacing of 0 becomes -6.
        /// </summary>
        SpriteFont[] loadBorderFont(ContentManager content, string name, float spacing)
        {
            SpriteFont[] fonts = new SpriteFont[]
            {
                content.Load<SpriteFont>(name + @"-border"),
                content.Load<SpriteFont>(name)
            };
            // The spacing is set on the loaded SpriteFont objects themselves.
            foreach (SpriteFont f in fonts)
            {
                f.Spacing = spacing - 6;
            }
            return fonts;
        }

        // Constructor
        public PageRenderer(GraphicsDevice gd, Loader loader)
        {
            // Content, translations, sprite sheets and layouts all come from the loader, which
            // must be fully loaded before this constructor runs.
            content = loader.content;
            // The one SpriteBatch that all drawing in this class goes through; Draw opens and
            // closes it each frame.
            sb = new SpriteBatch(gd);
            spriteEffect = loader.content.Load<Effect>(@"shaders\SpriteShader");
            // Fonts load before anything that measures them; initStatStringCache below reads
            // osdFont and osdNumbersFont.
            loadFonts(loader.content);
            translations = loader.translations;
            // SpriteFuncs shares this SpriteBatch, so its draws land in the batch opened by Draw.
            sf = new SpriteFuncs(loader.guiSprites, sb);
            boardThumbnails = loader.boardThumbs;
            pegThumbnails = loader.pegThumbs;

            // Universal screen items
            whitePixelTexture = new Texture2D(gd, 1, 1);
            uint[] whitePixels = new uint[] { uint.MaxValue };
            whitePixelTexture.SetData<uint>(whitePixels);
            PresentationParameters pp = gd.PresentationParameters;
            // Layout rectangles are computed once here, from the back buffer size at construction.
            screenRect = new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);

            centre = new Point(screenRect.Width / 2, screenRect.Height / 2);
            // An aspect ratio above 1.5 counts as widescreen: 1280x720 (1.78) qualifies and
            // 1024x768 (1.33) does not.
            bool widescreen = (float)screenRect.Width / screenRect.Height > 1.5;
            // GUI width is 80% of the reference width: 1024 pixels on widescreen, 819 otherwise.
            int width = (widescreen ? 1280 : 1024) * 80 / 100;
            // Math.Min(720, 768) is always 720, so the height is 576 in both cases.
            int height = Math.Min(720, 768) * 80 / 100;
            guiRect = new Rectangle(centre.X - width / 2, centre.Y - height / 2, width, height);
            // minWidth is always 819 (80% of 1024), so message boxes keep the same width whatever
            // the aspect ratio.
            int minWidth = Math.Min(1280, 1024) * 80 / 100;
            minGuiRect = new Rectangle(centre.X - minWidth / 2, centre.Y - height / 2, minWidth, height);

            // One label per puzzle layout, with N = PuzzleConfig.numLayoutsPerBoard. For i = 5,
            // world = 5 / N and the suffix is 5 % N + 1, so layouts are numbered from 1 within
            // each world.
            puzzleLabels = new string[loader.layouts.NumLayouts(GameMode.puzzle)];
            for (int i = 0; i < puzzleLabels.Length; i++)
            {
                int world = i / PuzzleConfig.numLayoutsPerBoard;
                puzzleLabels[i] = translate(boardThumbnails.orderedNames[world]) + " " + ((i % PuzzleConfig.numLayoutsPerBoard) + 1).ToString();
            }
            // Indices 0 and 1 clamp to menu-2, giving menu-2, menu-2, menu-2, menu-3, menu-4,
            // menu-5.
            for (int i = 0; i < maxMenuVariants; i++)
                menuVariants[i] = String.Format("menu-{0}", Math.Max(2, i));

            // These three run after the fonts, translations and thumbnail sheets are set, because
            // they read them.
            initStatStringCache();
            initCallbackObjects();
            initBoardColours();
        }

        /// <summary>
        /// Builds the fixed label/value layouts for the results page. Even slots hold translated
        /// labels and odd slots hold '-' placeholders that drawGameStats replaces; starStats holds
        /// a label and four star slots, twice.
        /// </summary>
        void initStatStringCache()
        {
            moveStats = new string[] { translate("NumMoves") + ": ", "-", "  " + translate("PersonalBest") + ": ", "-", "  " + translate("BestPossible") + ": ", "-" };
            jumpStats = new string[] { translate("SweepLength") + ": ", "-", "  " + translate("PersonalBest") + ": ", "-", "  " + translate("BestPossible") + ": ", "-" };
            starStats = new string[] {
                translate("Rating") + ": ", "", "", "", "",
                "  " + translate("PersonalBest") + ": ", "", "", "", ""
            };

            var f0 = osdFont[0];
            var f1 = osdFont[1];
            // Six fonts per pass, lined up with the six entries of moveStats and jumpStats: the
            // label face for labels and the numbers face for values.
            statPageFonts = new SpriteFont[][]
            {
                new SpriteFont[] {f0, osdNumbersFont[0], f0, osdNumbersFont[0], f0, osdNumbersFont[0]},
                new SpriteFont[] {f1, osdNumbersFont[1], f1, osdNumbersFont[1], f1, osdNumbersFont[1]}
            };
            // Ten osdFont entries per pass, one for each starStats slot.
            statStarFonts = new SpriteFont[][]
            {
                new SpriteFont[] {f0, f0, f0, f0, f0, f0, f0, f0, f0, f0},
                new SpriteFont[] {f1, f1, f1, f1, f1, f1, f1, f1, f1, f1}
            };
        }

        void initBoardColours()
        {
            // The keys must cover every board name that drawPuzzleThumb looks up through
            // boardThumbnails.orderedNames, because the Dictionary indexer throws on a missing
            // key.
            boardColours = new Dictionary<string, Color>(8);
            boardColours.Add("industry", new Color(233, 24, 24));
            boardColours.Add("space", new Color(255, 139, 0));
            boardColours.Add("ocean", new Color(2, 180, 255));
            boardColours.Add("military", new Color(126, 209, 41));
            boardColours.Add("fantasy", new Color(210, 1, 255));
            boardColours.Add("concert", new Color(115, 36, 214));
            boardColours.Add("western", new Color(241, 186, 13));
            boardColours.Add("rural", new Color(126, 209, 41));
        }

        /// <summary>
        /// Per-frame step that advances the timed counters Draw reads; Draw itself does not advance
        /// them.
        /// </summary>
        public void Update(GameTime gameTime, PageInfo currentPage, Stack<PageInfo> history, IController activeController)
        {
            updateFps(gameTime);
            updateAnimation(gameTime, currentPage, history, activeController);
        }

        /// <summary>
        /// Moves a slide counter one step toward numPromptFrames when wanted and toward 0
        /// otherwise. A full slide takes 10 frames each way, and reversing mid-slide continues from
        /// the current position.
        /// </summary>
        void updatePrompt(ref int frameCount, bool needIt)
        {
            if (needIt && frameCount < numPromptFrames)
                frameCount++;
            if (!needIt && frameCount > 0)
                frameCount--;
        }

        /// <summary>
        /// Decides from the page type which prompts and overlays should be visible, then steps each
        /// counter once.
        /// </summary>
        void updateAnimation(GameTime gameTime, PageInfo currentPage, Stack<PageInfo> history, IController activeController)
        {
            PageInfo c = currentPage;
            bool left = false;
            bool right = false;
            bool osd = false;
            bool scroll = false;
            // Any page type without a case here leaves all four flags false, so every prompt and
            // the stat bar slide out.
            switch (c.type)
            {
                case PageType.list:
                    left = right = true;
                    break;
                case PageType.menu:
                case PageType.logo:
                case PageType.title:
                    // On these pages the back prompt appears only when there is a page in the
                    // history to go back to.
                    left = (history.Count > 0);
                    right = true;
                    break;
                case PageType.game:
                    osd = true;
                    break;
                case PageType.message:
                case PageType.results:
                case PageType.unlock:
                    right = true;
                    break;
                case PageType.info:
                case PageType.sliders:
                case PageType.controls:
                    left = true;
                    break;
                case PageType.results2:
                    scroll = true;
                    break;
            }

            // Change forward prompt depending on current page
            if (right)
            {
                // The forward caption is reset each time it is wanted, then switched to Continue
                // for message, results and unlock pages.
                forwardCaptionId = "ASelect";
                if (c.type == PageType.message || c.type == PageType.results ||
                    c.type == PageType.unlock)
                    forwardCaptionId = "AContinue";
            }

            if (left)
                backCaptionId = "BackB";

            // Change back prompt when entering the game from the undo screen
            if (c.prev == "UndoIntoGame")
            {
                left = true;
                backCaptionId = "UndoB";
            }

            // The sliders page relabels the back prompt as Done. This runs after the undo
            // override, so Done wins if both apply.
            if (c.type == PageType.sliders)
                backCaptionId = "DoneB";
            // Only frameCount and the three slide counters change here; left, right and osd are
            // their targets.
            frameCount++;
            updatePrompt(ref leftPromptFrame, left);
            updatePrompt(ref rightPromptFrame, right);
            updatePrompt(ref osdFrame, osd);
            
            // Scrolling
            if (scroll)
            {
                // Scrolls one pixel per frame plus the left stick. Full up (Y = 1) adds 51 and
                // full down (Y = -1) gives -49, so the player can rewind; the value is clamped at
                // 0 below.
                scrollFrames += 1 + (int)(GamePad.GetState(activeController.PlayerIndex).ThumbSticks.Left.Y * 50);
                if (scrollFrames < 0)
                    scrollFrames = 0;
            }
            else
                scrollFrames = 0;

            // The pulse wraps every 90 frames but restarts at 0 whenever the selection or page
            // changes, so a new selection starts at full alpha.
            pulseFrame = (pulseFrame + 1) % pulsePeriodFrames;
            if (lastSelectedIndex != currentPage.currentItem || currentPage != lastPage)
                pulseFrame = 0;
            // Jiggle counters count down to 0 and stop there; the Start*Animation methods set them
            // back to their full length.
            if (lockJiggleFrame > 0)
                lockJiggleFrame--;
            if (menuJiggleFrame > 0)
                menuJiggleFrame--;
            if (listJiggleFrame > 0)
                listJiggleFrame--;
            // Stored for the next call's pulse reset check.
            lastSelectedIndex = currentPage.currentItem;
            lastPage = currentPage;
        }

        /// <summary>
        /// Sets the lock shake counter to its full 30 frames; drawLockedMessageBox applies the
        /// shake.
        /// </summary>
        public void StartDeniedAnimation()
        {
            lockJiggleFrame = numLockJiggleFrames;
        }

        public void StartMenuAnimation()
        {
            menuJiggleFrame = numJiggleFrames;
        }

        public void StartListAnimation()
        {
            listJiggleFrame = numJiggleFrames;
        }

        /// <summary>
        /// Lock shake: 5 pixels on each axis, the largest amplitude of the three jiggles.
        /// </summary>
        Rectangle lockJiggleOffset(Rectangle rect)
        {
            return jiggleOffset(rect, lockJiggleFrame, numLockJiggleFrames, 5, 5, 50, 70);
        }

        /// <summary>
        /// List and menu jiggles share a 4 by 2 pixel amplitude and differ only in the horizontal
        /// frequency factor (40 against 50).
        /// </summary>
        Rectangle listJiggleOffset(Rectangle rect)
        {
            return jiggleOffset(rect, listJiggleFrame, numJiggleFrames, 4, 2, 40, 60);
        }

        Rectangle menuJiggleOffset(Rectangle rect)
        {
            return jiggleOffset(rect, menuJiggleFrame, numJiggleFrames, 4, 2, 50, 70);
        }

        /// <summary>
        /// Point form for menu text positions; a zero-size rectangle carries the offset.
        /// </summary>
        Rectangle menuJiggleOffset(int x, int y)
        {
            return menuJiggleOffset(new Rectangle(x, y, 0, 0));
        }

        /// <summary>
        /// Offsets rect by a damped sine. frame*fx/numFrames is integer division done before Sin,
        /// and the amplitude scales by frame/numFrames, so the shake fades to nothing as the
        /// counter reaches 0. For the lock at frame 15, Sin(25) * 5 * 0.5 ≈ -0.33 truncates to 0;
        /// at frame 30, Sin(50) * 5 ≈ -1.31 truncates to -1.
        /// </summary>
        static Rectangle jiggleOffset(Rectangle rect, int frame, int numFrames, double ax, double ay, int fx, int fy)
        {
            int jx = (int)(Math.Sin(frame * fx / numFrames) * ax * frame / numFrames);
            int jy = (int)(Math.Sin(frame * fy / numFrames) * ay * frame / numFrames);
            rect.Offset(jx, jy);
            return rect;
        }

        /// <summary>
        /// Slides the back caption in at the bottom-left of the GUI and the forward caption at the
        /// bottom-right.
        /// </summary>
        void drawPrompts(PageInfo currentPage)
        {
            // The hidden position is one text line below the screen edge, so at frame 0 the prompt
            // is fully off-screen.
            int hiddenY = screenRect.Bottom + promptFont[0].LineSpacing;
            int visibleY = guiRect.Bottom;

            if (leftPromptFrame > 0)
            {
                // Linear slide: at frame 5 of 10 the prompt is halfway between hiddenY and
                // guiRect.Bottom.
                int y = hiddenY + (visibleY - hiddenY) * leftPromptFrame / numPromptFrames;
                sf.AlignStringBordered(translate(backCaptionId), promptFont, promptTextColour, HAlignment.left, VAlignment.bottom, guiRect.Left, y);
            }
            if (rightPromptFrame > 0)
            {
                int y = hiddenY + (visibleY - hiddenY) * rightPromptFrame / numPromptFrames;
                sf.AlignStringBordered(translate(forwardCaptionId), promptFont, promptTextColour, HAlignment.right, VAlignment.bottom, guiRect.Right, y);
            }
        }

        /// <summary>
        /// Draws the in-game stat bar. Two mask strips grow in from the left and right screen edges
        /// as osdFrame rises, and the text appears once the strips are fully out.
        /// </summary>
        void drawOsd(GameState gameState, GameConfiguration gameConfig)
        {
            if (osdFrame > 0)
            {
                // complete is true while osdFrame is between 1 and 9; the stat text below is drawn
                // only at the full value of 10.
                bool complete = (osdFrame != numPromptFrames);

                // Draw Mask
                Rectangle maskRect = sf.SourceRect("plain-mask");
                const int expandX = 200;
                // The left strip's right edge travels from 0 to guiRect.Left + 200, and the right
                // strip's left edge mirrors it from the screen's right side.
                int leftX = (guiRect.Left + expandX) * osdFrame / numPromptFrames;
                int rightX = screenRect.Right - (guiRect.Left + expandX) * osdFrame / numPromptFrames;
                int lineSpace = osdNumbersFont[0].LineSpacing;
                int inflate = lineSpace / 4;
                int half = lineSpace / 2;
                int top = guiRect.Top + lineSpace + inflate;
                int expand = maskRect.Height;
                int width = leftX + expand;
                // Starting at -expand keeps the mask's end cap off-screen on the left while its
                // right edge lands at leftX; the same rectangle then moves to rightX for the right
                // strip.
                Rectangle osdRect = new Rectangle(-expand, guiRect.Top, width, 2 * lineSpace + 2 * inflate);
                sf.ExpandSprite(maskRect, osdRect);
                osdRect.X = rightX;
                sf.ExpandSprite(maskRect, osdRect);

                if (!complete)
                {
                    // Stamps
                    BoardState board = gameState.boardState;
                    LayoutInfo info = gameState.layout.info;
                    // Two passes: border fonts in black first, then plain fonts in osdTextColour
                    // over them.
                    for (int n = 0; n < 2; n++)
                    {
                        SpriteFont[] f = osdStatFonts[n];
                        Color c = (n == 0) ? Color.Black : osdTextColour;
                        // The left block is right-aligned against the left strip's edge, with
                        // moves and target half a line above and below the bar's centre. The right
                        // block is left-aligned and shows sweep length and the puzzle label.
                        sf.AlignStatString(translate("NumMoves"), ":", board.NumMoves, f, c, HAlignment.right, VAlignment.middle, leftX - inflate, top - half);
                        sf.AlignStatString(translate("Target"), ":", info.minMoves, f, c, HAlignment.right, VAlignment.middle, leftX - inflate, top + half);
                        sf.AlignStatString(translate("SweepLength"), ":", board.CurrentSweepLength, f, c, HAlignment.left, VAlignment.middle, rightX + inflate, top - half);
                        sf.AlignString(puzzleLabels[gameConfig.layoutIndex], f[0], c, HAlignment.left, VAlignment.middle, rightX + inflate, top + half);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up display text by id. An empty id gives an empty string, and a missing id gives
        /// the id in square brackets, so missing entries show their id on screen.
        /// </summary>
        string translate(string id)
        {
            string t = "";
            if (id != "")
                if (!translations.TryGetValue(id, out t))
                    t = "[" + id + "]";
            return t;
        }

        /// <summary>
        /// Like translate, but returns an empty string for a missing id; message titles use it so a
        /// missing title shows nothing.
        /// </summary>
        string translateOrBlank(string id)
        {
            string t;
            if (translations.TryGetValue(id, out t))
                return t;
            return "";
        }

        /// <summary>
        /// Triangle wave over the pulse period: frame 0 gives |−45/90| + 0.5 = 1.0, frame 45 gives
        /// 0.5, and frame 89 gives about 0.99.
        /// </summary>
        float pulseBlendAlpha()
        {
            return Math.Abs((pulseFrame - pulsePeriodFrames / 2) / (float)pulsePeriodFrames) + .5f;
        }

        // UI Elements
        void drawMenu(List<string> items, int currentItem, Dictionary<string, PageInfo> pages)
        {
            // The background sprite is chosen by item count through menuVariants, so items.Count
            // must be below 6.
            string menu = menuVariants[items.Count];
            Rectangle menuRect = sf.SourceRect(menu);
            Rectangle dotRect = sf.SourceRect("dot");
            // Rows are spaced at a fifth of the background sprite's height, and the first row sits
            // half a step below the GUI top.
            int vItemSpace = menuRect.Height / 5;
            int n = 0;

            const int xOffset = 250;
            int x = centre.X;
            int menuTop = guiRect.Top + vItemSpace / 2;
            int dotSpace = vItemSpace / 4;
            sf.AlignSprite(menuRect, HAlignment.left, VAlignment.top, x - xOffset, guiRect.Top, Color.White);
            foreach (string s in items)
            {
                string t = translate(s);
                Color color = highlightTextColour;
                // Links with no matching page entry are still listed but drawn gray.
                if (!pages.ContainsKey(s))
                    color = disabledTextColour;
                int y = menuTop + n * vItemSpace;
                // Only the selected row gets the dot marker and the menu jiggle. Text always
                // starts after the dot width plus two dot gaps, so selecting a row does not shift
                // it sideways.
                if (n == currentItem)
                {
                    sf.AlignSprite(dotRect, HAlignment.left, VAlignment.middle, x + dotSpace, y, Color.White);
                    sf.AlignStringBordered(t, menuFont, color, HAlignment.left, VAlignment.middle, menuJiggleOffset(x + dotRect.Width + dotSpace * 2, y));
                }
                else
                    sf.AlignStringBordered(t, menuFont, color, HAlignment.left, VAlignment.middle, x + dotRect.Width + dotSpace * 2, y);
                n++;
            }
        }

        /// <summary>
        /// Rates a world by its weakest puzzle: scans the world's layouts (index section*N + i) and
        /// returns the lowest star rating. Ratings of 0, 2 and 4 give worst 0 and best 4, so the
        /// result is 1 and the world shows as started rather than unplayed; all zeros stay 0.
        /// </summary>
        int worldStarRating(int sectionIndex, GameMode mode, GameState gameState)
        {
            // Worst regular rating in section
            int worstStar = 4;
            int bestStar = 0;
            for (int i = 0; i < PuzzleConfig.numLayoutsPerBoard; i++)
            {
                int layoutIndex = i + sectionIndex * PuzzleConfig.numLayoutsPerBoard;
                gameState.layouts.LoadLayout(mode, layoutIndex);
                int starRating = gameState.Progress.GetStarRating(layoutIndex);
                if (starRating < worstStar)
                    worstStar = starRating;
                if (starRating > bestStar)
                    bestStar = starRating;
            }
            if (worstStar == 0 && bestStar > 0)
                return 1; // So it can get out of the "unplayed" state
            return worstStar;
        }

        /// <summary>
        /// A negative rating means locked and draws four padlocked stars; otherwise the rating
        /// indexes ratingStrings and must be 0 to 4. The text is anchored bottom-left at (x, y).
        /// </summary>
        void drawStars(int rating, int x, int y)
        {
            if (rating < 0)
            {
                sf.AlignString("{star-locked}{star-locked}{star-locked}{star-locked}", smallPlain[0], Color.White, HAlignment.left, VAlignment.bottom, x, y);
                return;
            }
            sf.AlignString(ratingStrings[rating], smallPlain[0], Color.White, HAlignment.left, VAlignment.bottom, x, y);
        }

        /// <summary>
        /// Same as drawStars with small icons, centred at the bottom of boxRect.
        /// </summary>
        void drawSmallStars(int rating, Rectangle boxRect)
        {
            if (rating < 0)
            {
                sf.AlignString("{star-locked-small}{star-locked-small}{star-locked-small}{star-locked-small}", smallPlain[0], Color.White, HAlignment.centre, VAlignment.bottom, boxRect);
                return;
            }
            sf.AlignString(smallRatingStrings[rating], smallPlain[0], Color.White, HAlignment.centre, VAlignment.bottom, boxRect);
        }

        /// <summary>
        /// Writes four star tokens into dest from offset: the first rating slots are full and the
        /// rest empty. Rating 3 at offset 1 fills dest[1..3] with full stars and dest[4] with an
        /// empty one.
        /// </summary>
        void arrayStars(string[] dest, int offset, int rating)
        {
            for (int n = 0; n < 4; n++)
                dest[n + offset] = (n < rating) ? "{star-full}" : "{star-empty}";
        }

        /// <summary>
        /// Draws the panel shown over a locked selection and returns the area for its explanatory
        /// text. The panel is guiRect squeezed to half its height and moved down one body line. The
        /// mask is drawn before the lock jiggle is applied, so the backing stays still while the
        /// padlock and the Locked text shake.
        /// </summary>
        Rectangle drawLockedMessageBox()
        {
            Rectangle rect = guiRect;
            rect.Inflate(0, -rect.Height / 4);
            rect.Offset(0, listBodyFont[0].LineSpacing);
            sb.Draw(sf.spriteSheet.Texture, rect, sf.spriteSheet.SourceRectangle("plain-mask"), Color.White);
            rect = lockJiggleOffset(rect);
            int x = rect.Center.X;
            int y = rect.Top + listBodyFont[0].LineSpacing;
            // AlignSprite and AlignStringBordered return the height they used here, so y walks
            // down past the padlock and then the caption.
            y += sf.AlignSprite("padlock-large", HAlignment.centre, VAlignment.top, x, y, Color.White);
            y += sf.AlignStringBordered(translate("Locked"), listBodyFont, highlightTextColour, HAlignment.centre, VAlignment.top, x, y);
            // The returned rect starts below the caption but keeps the panel's full height.
            rect.Y = y;
            return rect;
        }

        /// <summary>
        /// Per-item context handed to the list delegates; drawList changes and reuses one copy as
        /// it walks the visible items.
        /// </summary>
        struct ListItemInfo
        {
            public int index;
            public bool unlocked;
            public Rectangle rect;
            public GameState gameState;
            public GameConfiguration gameConfig;
        }
        /// <summary>
        /// Draws a horizontal scrolling strip of lozenges for any list page, with the content
        /// supplied by delegates. Thumbnails are drawn for every visible item, captions for all but
        /// the selected one, and an info panel inside the selected lozenge. When the selection is
        /// locked, its text goes in a separate panel. Each delegate receives its own copy of the
        /// ListItemInfo struct.
        /// </summary>
        void drawList(PageInfo currentPage, Func<int, bool> unlockedFunc, Action<ListItemInfo> drawThumbFunc, Action<ListItemInfo> drawCaptionFunc, Action<ListItemInfo> drawInfoFunc, Action<ListItemInfo> drawLockedInfoFunc, GameState gameState, GameConfiguration gameConfig)
        {
            ListItemInfo li = new ListItemInfo { gameState = gameState, gameConfig = gameConfig };
            Rectangle itemRect = sf.SourceRect(@"list-item");
            Rectangle selectedRect = sf.SourceRect(@"list-item-selected");

            // Determine how many items can displayed, and where to place them
            int numItems = currentPage.links.Count;
            int currentItem = currentPage.currentItem;
            bool currentUnlocked = unlockedFunc(currentItem);
            // The locked panel is drawn before the strip, so with deferred sorting the strip's
            // sprites are layered on top of it.
            if (!currentUnlocked)
            {
                li.rect = drawLockedMessageBox();
                li.index = currentItem;
                li.unlocked = false;
                drawLockedInfoFunc(li);
            }
            int availWidth = guiRect.Width;
            // One selected-size slot plus as many normal slots as fit in the remaining width;
            // groupWidth then centres that set within guiRect.
            int itemsToDraw = 1 + (availWidth - selectedRect.Width) / itemRect.Width;
            int groupWidth = selectedRect.Width + itemRect.Width * (itemsToDraw - 1);
            int startX = guiRect.X + (guiRect.Width - groupWidth) / 2;
            int top = guiRect.Top;

            // Adjust scroll pos to bring currently selected item into view
            if (scrollPos + itemsToDraw > numItems)
                scrollPos = numItems - itemsToDraw;
            if (currentItem <= 1)
                scrollPos = 0;
            else if (currentItem >= numItems - 2)
                scrollPos = numItems - itemsToDraw;
            else if (currentItem <= scrollPos)
                scrollPos = currentItem - 1;
            else if (currentItem >= scrollPos + itemsToDraw - 2)
                scrollPos = currentItem - itemsToDraw + 2;

            // Lozenge
            int x = startX;
            // Backgrounds for the visible slots. The selected slot uses the wider sprite, so the
            // slots after it shift right by the difference.
            for (int index = scrollPos; index < scrollPos + itemsToDraw; index++)
            {
                Rectangle sr = (index == currentItem) ? selectedRect : itemRect;
                sf.AlignSprite(sr, HAlignment.left, VAlignment.top, x, top, Color.White);
                x += sr.Width;
            }

            // Scroll arrows
            if (scrollPos + itemsToDraw < numItems)
                sf.AlignSprite("list-arrow-right", HAlignment.left, VAlignment.top, x, top, Color.White);
            if (scrollPos > 0)
                sf.AlignSprite("list-arrow-left", HAlignment.right, VAlignment.top, startX, top, Color.White);
            
            // Thumbnails
            x = startX;
            // The loop variable lives in li, so each delegate sees the current index. Thumbnails
            // are 116 pixels square in the selected slot and 62 elsewhere, inset by thumbOffsetX
            // and thumbOffsetY.
            for (li.index = scrollPos; li.index < scrollPos + itemsToDraw; li.index++)
            {
                li.unlocked = unlockedFunc(li.index);
                if (li.index == currentItem)
                {
                    li.rect = new Rectangle(x + thumbOffsetX, top + thumbOffsetY, 116, 116);
                    drawThumbFunc(li);
                    if (!li.unlocked)
                        sf.AlignSprite("padlock-large", HAlignment.left, VAlignment.top, x, top, Color.White);
                }
                else
                {
                    li.rect = new Rectangle(x + thumbOffsetX, top + thumbOffsetY, 62, 62);
                    drawThumbFunc(li);
                    if (!li.unlocked)
                        sf.AlignSprite("padlock", HAlignment.left, VAlignment.top, x, top, Color.White);
                }
                x += (li.index == currentItem) ? selectedRect.Width : itemRect.Width;
            }

            // Captions
            li.rect = itemRect;
            li.rect.Location = new Point(startX, top);
            li.rect.Inflate(-11, -3);
            for (li.index = scrollPos; li.index < scrollPos + itemsToDraw; li.index++)
            {
                if (li.index == currentItem)
                { li.rect.X += selectedRect.Width; continue; }
                li.unlocked = unlockedFunc(li.index);
                drawCaptionFunc(li);
                li.rect.X += itemRect.Width;
            }

            // Information
            const int infoLeft = 135;
            // The info panel sits inside the selected lozenge, 135 pixels from its left edge and 9
            // from its top and bottom; its left offset counts the normal-width slots before the
            // selection.
            li.rect = new Rectangle(startX + itemRect.Width * (currentItem - scrollPos) + infoLeft, top + 9, selectedRect.Width - infoLeft, selectedRect.Height - 18);
            li.index = currentItem;
            li.unlocked = currentUnlocked;
            drawInfoFunc(li);
        }

        /// <summary>
        /// World thumbnail taken from the board sheet by list index and tinted when locked.
        /// </summary>
        void drawWorldThumb(ListItemInfo li)
        {
            Rectangle src = boardThumbnails.SourceRectangle(li.index);
            sb.Draw(boardThumbnails.Texture, li.rect, src, li.unlocked ? Color.White : lockedColour);
        }

        /// <summary>
        /// Locked worlds pass -1, so padlocked stars are drawn.
        /// </summary>
        void drawWorldCaption(ListItemInfo li)
        {
            int starRating = li.unlocked ? worldStarRating(li.index, li.gameConfig.mode, li.gameState) : -1;
            drawSmallStars(starRating, li.rect);
        }

        void drawWorldInfo(ListItemInfo li)
        {
            // Draws the title, then the world name with the list jiggle, then large stars at the
            // panel's bottom-left.
            string s1 = translate(boardThumbnails.orderedNames[li.index]);
            HAlignment halign = HAlignment.left;
            sf.AlignStringBordered(translate("World"), listTitleFont, highlightTextColour, halign, VAlignment.top, li.rect);
            sf.AlignStringBordered(s1, listBodyFont, highlightTextColour, halign, VAlignment.middle, listJiggleOffset(li.rect));
            int starRating = li.unlocked ? worldStarRating(li.index, li.gameConfig.mode, li.gameState) : -1;
            drawStars(starRating, li.rect.X, li.rect.Bottom);
        }

        /// <summary>
        /// Builds the 'solve X' text naming the layout at offset 3 in the previous world. For
        /// locked world 2 that is layout N + 3, the previous world's fourth puzzle label.
        /// </summary>
        string worldUnlockCondition(string msgId, int lockedWorldIndex)
        {
            int prevWorld = lockedWorldIndex - 1;
            int layoutIndex = prevWorld * PuzzleConfig.numLayoutsPerBoard + 3;
            return format(translate(msgId), puzzleLabels[layoutIndex]);
        }

        /// <summary>
        /// Flows the world's unlock requirement across the locked panel's rect.
        /// </summary>
        void drawLockedWorldInfo(ListItemInfo li)
        {
            string msg = worldUnlockCondition("ToUnlockWorldSolveX", li.index);
            sf.FlowStringBordered(msg, messageFont, messageTextColour, HAlignment.centre, VAlignment.top, li.rect);
        }

        /// <summary>
        /// Draws a puzzle's starting peg pattern as its thumbnail: a frame sprite, then one peg
        /// sprite per occupied start position, coloured by the current board.
        /// </summary>
        void drawPuzzleThumb(ListItemInfo li)
        {
            // Peg sizes
            Rectangle thumbFrame = sf.SourceRect("puzzle-thumb-small");
            Rectangle pegRect = sf.SourceRect("peg-9px");
            // Rects in the selected slot (116 pixels) are wider than the small frame and get the
            // big frame with 16-pixel pegs; the others use 9-pixel pegs.
            if (li.rect.Width > thumbFrame.Width)
            {
                thumbFrame = sf.SourceRect("puzzle-thumb-big");
                pegRect = sf.SourceRect("peg-16px");
            }

            var pegColour = li.unlocked ? Color.White : lockedColour;
            Layout layout = li.gameState.layouts.LoadLayout(li.gameConfig.mode, li.gameConfig.LayoutIndexForMenu(li.index));
            sf.AlignSprite(thumbFrame, HAlignment.centre, VAlignment.middle, li.rect, pegColour);
            // The peg colour comes from the configured board, not from the world the listed layout
            // belongs to.
            Color colour = boardColours[boardThumbnails.orderedNames[li.gameConfig.boardIndex]];
            if (!li.unlocked)
                colour = new Color(colour.ToVector3() / 2);
            // Only entries whose value is true get a peg. Position (x, y) is scaled by the peg
            // size from the thumbnail centre, with y flipped so a positive y draws upward.
            foreach (var pair in layout.startPositions)
                if (pair.Value)
                {
                    Position pos = pair.Key;
                    int pegX = li.rect.Center.X + pegRect.Width * pos.x;
                    int pegY = li.rect.Center.Y - pegRect.Height * pos.y;
                    sf.AlignSprite(pegRect, HAlignment.centre, VAlignment.middle, pegX, pegY, colour);
                }
        }

        /// <summary>
        /// Small stars, plus the puzzle's 1-based number within its world at the top-right of the
        /// caption box.
        /// </summary>
        void drawPuzzleCaption(ListItemInfo li)
        {
            int layoutIndex = li.gameConfig.LayoutIndexForMenu(li.index);
            int starRating = li.unlocked ? li.gameState.Progress.GetStarRating(layoutIndex) : -1;
            drawSmallStars(starRating, li.rect);
            int num = (layoutIndex % PuzzleConfig.numLayoutsPerBoard) + 1;
            sf.AlignStringBordered(format(num), listIndexFont, highlightTextColour, HAlignment.right, VAlignment.top, li.rect.Right, li.rect.Top + thumbOffsetY - 3);
        }

        /// <summary>
        /// Draws the title, the label with the list jiggle, and large stars for the selected
        /// puzzle.
        /// </summary>
        void drawPuzzleInfo(ListItemInfo li)
        {
            int layoutIndex = li.gameConfig.LayoutIndexForMenu(li.index);
            HAlignment halign = HAlignment.left;
            sf.AlignStringBordered(translate("Puzzle"), listTitleFont, highlightTextColour, halign, VAlignment.top, li.rect);
            // Refreshes the shared puzzleInfo slots with the world name and number; the label
            // drawn below comes from puzzleLabels.
            puzzleInfo[0] = translate(boardThumbnails.orderedNames[layoutIndex / PuzzleConfig.numLayoutsPerBoard]);
            puzzleInfo[1] = format((layoutIndex % PuzzleConfig.numLayoutsPerBoard) + 1);
            sf.AlignStringBordered(puzzleLabels[layoutIndex], listBodyFont, highlightTextColour, halign, VAlignment.middle, listJiggleOffset(li.rect));
            int starRating = li.unlocked ? li.gameState.Progress.GetStarRating(layoutIndex) : -1;
            drawStars(starRating, li.rect.X, li.rect.Bottom);
        }

        void drawLockedPuzzleInfo(ListItemInfo li)
        {
            sf.FlowStringBordered(translate("NeedSolvePrevious"), messageFont, messageTextColour, HAlignment.centre, VAlignment.top, li.rect);
        }

        /// <summary>
        /// Peg set thumbnail taken from the peg sheet and tinted when locked.
        /// </summary>
        void drawPegThumb(ListItemInfo li)
        {
            Rectangle src = pegThumbnails.SourceRectangle(li.index);
            sb.Draw(pegThumbnails.Texture, li.rect, src, li.unlocked ? Color.White : lockedColour);
        }

        /// <summary>
        /// Peg lists show no caption under unselected items.
        /// </summary>
        void drawPegCaption(ListItemInfo li)
        {
        }

        /// <summary>
        /// Every fourth peg (indices 3, 7, 11 and so on) is titled as a team, the rest as a peg.
        /// </summary>
        void drawPegInfo(ListItemInfo li)
        {
            string s = translate(pegThumbnails.orderedNames[li.index]);
            HAlignment halign = HAlignment.left;
            sf.AlignStringBordered(translate(isTeam(li.index) ? "Team" : "Peg"), listTitleFont, highlightTextColour, halign, VAlignment.top, li.rect);
            sf.AlignStringBordered(s, listBodyFont, highlightTextColour, halign, VAlignment.middle, listJiggleOffset(li.rect));
        }

        /// <summary>
        /// Chooses the unlock hint by the peg's position within each group of four. Positions 0 and
        /// 1 name the puzzle that unlocks world index/4; positions 2 and 3 name a layout and a 3-
        /// or 4-star target from PlayerProgress. Peg 5 is position 1, so it uses
        /// worldUnlockCondition with world 1, which names layout 3 of world 0.
        /// </summary>
        void drawLockedPegInfo(ListItemInfo li)
        {
            int patternIndex = li.index % 4;
            string msg;
            if (patternIndex < 2)
            {
                msg = worldUnlockCondition("ToUnlockPegSolveX", li.index / 4);
                sf.FlowStringBordered(msg, messageFont, messageTextColour, HAlignment.centre, VAlignment.top, li.rect);
            }
            else
            {
                int layoutIndex = PlayerProgress.LayoutForPeg(li.index);
                int starsNeeded = PlayerProgress.StarsNeededToUnlock(li.index);
                // Any requirement other than 3 stars uses the 4-star text.
                string id = (starsNeeded == 3) ? "ToUnlockPegGet3StarsOnX" : "ToUnlockPegGet4StarsOnX";
                msg = format(translate(id), puzzleLabels[layoutIndex]);
                sf.FlowStringBordered(msg, messageFont, messageTextColour, HAlignment.centre, VAlignment.top, li.rect);
            }
        }

        // Callback objects
        Action<ListItemInfo> drawWorldThumbF, drawWorldCaptionF, drawWorldInfoF, drawLockedWorldInfoF;
        Action<ListItemInfo> drawPuzzleThumbF, drawPuzzleCaptionF, drawPuzzleInfoF, drawLockedPuzzleInfoF;
        Action<ListItemInfo> drawPegThumbF, drawPegCaptionF, drawPegInfoF, drawLockedPegInfoF;
        void initCallbackObjects()
        {
            drawWorldThumbF = drawWorldThumb;
            drawWorldCaptionF = drawWorldCaption;
            drawWorldInfoF = drawWorldInfo;
            drawLockedWorldInfoF = drawLockedWorldInfo;
            drawPuzzleThumbF = drawPuzzleThumb;
            drawPuzzleCaptionF = drawPuzzleCaption;
            drawPuzzleInfoF = drawPuzzleInfo;
            drawLockedPuzzleInfoF = drawLockedPuzzleInfo;
            drawPegThumbF = drawPegThumb;
            drawPegCaptionF = drawPegCaption;
            drawPegInfoF = drawPegInfo;
            drawLockedPegInfoF = drawLockedPegInfo;
        }

        /// <summary>
        /// Team pegs are every fourth index: 3, 7, 11 and so on.
        /// </summary>
        bool isTeam(int pegIndex)
        {
            return (pegIndex + 1) % 4 == 0;
        }

        /// <summary>
        /// Returns the top edge that places a box of the given height at the top, middle or bottom
        /// of minGuiRect; any value other than bottom or middle is treated as top.
        /// </summary>
        int alignVertically(int height, VAlignment valign)
        {
            switch (valign)
            {
                case VAlignment.bottom:
                    return minGuiRect.Bottom - height;
                case VAlignment.middle:
                    return minGuiRect.Center.Y - height / 2;
                default:
                    return minGuiRect.Top;
            }
        }

        /// <summary>
        /// Stretches the mask sprite over a box as wide as minGuiRect and returns the box shrunk by
        /// half a message line on every side, which is the content area.
        /// </summary>
        Rectangle drawMessageBox(int top, int outerHeight)
        {
            Rectangle maskRect = sf.SourceRect("plain-mask");
            Rectangle messageRect = minGuiRect;
            messageRect.Y = top;
            messageRect.Height = outerHeight;
            sf.ExpandSprite(maskRect, messageRect);
            int inflate = messageFont[0].LineSpacing / 2;
            messageRect.Inflate(-inflate, -inflate);
            return messageRect;
        }

        /// <summary>
        /// Sizes the outer box as the content height plus half a line of padding at top and bottom,
        /// then places it with alignVertically.
        /// </summary>
        Rectangle drawMessageBox(int contentHeight, VAlignment valign)
        {
            int inflate = messageFont[0].LineSpacing / 2;
            int outerHeight = contentHeight + 2 * inflate;
            int top = alignVertically(outerHeight, valign);
            return drawMessageBox(top, outerHeight);
        }

        /// <summary>
        /// Stacks a title box, a gap of half a message line and a content box, and aligns them as
        /// one block. With a message line spacing of 30 and a title spacing of 40, the title box is
        /// 70 tall, the gap 15, and the block 70 + 15 + contentHeight + 30. Returns the content
        /// box's inner rect.
        /// </summary>
        Rectangle drawTitledMessageBox(string titleId, int contentHeight, VAlignment valign)
        {
            int inflate = messageFont[0].LineSpacing / 2;
            int titleHeight = messageTitleFont[0].LineSpacing + 2 * inflate;
            int outerHeight = contentHeight + 2 * inflate;
            int gap = inflate;
            int superHeight = titleHeight + outerHeight + gap;
            int top = alignVertically(superHeight, valign);
            Rectangle titleRect = drawMessageBox(top, titleHeight);
            // Missing titles render empty rather than bracketed.
            string titleString = translateOrBlank(titleId);
            sf.AlignStringBordered(titleString, messageTitleFont, highlightTextColour, HAlignment.left, VAlignment.middle, titleRect);
            return drawMessageBox(top + titleHeight + gap, outerHeight);
        }

        void drawMessage(string titleId, string textId)
        {
            // Storage-disconnected messages get half the GUI height for their text, other messages
            // a quarter.
            int contentHeight = textId.StartsWith("StorageDisconnected") ? minGuiRect.Height / 2 : minGuiRect.Height / 4;
            Rectangle messageRect = drawTitledMessageBox(titleId, contentHeight, VAlignment.middle);
            string messageString = translate(textId);
            sf.FlowStringBordered(messageString, messageFont, messageTextColour, HAlignment.centre, VAlignment.middle, messageRect);
        }

        void drawInfo(string titleId, string textId)
        {
            Rectangle messageRect = drawTitledMessageBox(titleId, minGuiRect.Height * 2 / 3, VAlignment.top);
            // Advanced help text is left-aligned; all other info text is centred.
            HAlignment h = (textId == "AdvancedHelpText") ? HAlignment.left : HAlignment.centre;
            sf.FlowStringBordered(translate(textId), messageFont, messageTextColour, h, VAlignment.middle, messageRect);
        }

        /// <summary>
        /// Draws a title box and a content box with a bordered icon on the left, and flows the text
        /// in the remaining width to its right.
        /// </summary>
        void drawIconMessage(Texture2D tex, Rectangle iconRect, string titleId, string msgId)
        {
            // Frame
            Rectangle frameRect = sf.SourceRect("thumbnail-border");
            Rectangle messageRect = drawTitledMessageBox(titleId, frameRect.Height, VAlignment.middle);
            sf.AlignSprite(frameRect, HAlignment.left, VAlignment.top, messageRect, Color.White);

            // Thumbnail
            sb.Draw(tex, new Vector2(messageRect.Left + 2, messageRect.Top + 2), iconRect, Color.White);

            // Message
            messageRect.Inflate(-frameRect.Width / 2, 0);
            messageRect.Offset(frameRect.Width / 2, 0);
            sf.FlowStringBordered(translate(msgId), tutorialFont, tutorialColor, HAlignment.centre, VAlignment.middle, messageRect);
        }

        /// <summary>
        /// Announces a newly unlocked peg set when pegToAnnounce is non-zero, and otherwise a
        /// world, using worldToAnnounce.
        /// </summary>
        void drawUnlockMessage(GameState gameState)
        {
            SpriteSheet spriteSheet;
            string titleId, msgId;
            int index;
            if (gameState.pegToAnnounce != 0)
            {
                spriteSheet = pegThumbnails;
                titleId = isTeam(gameState.pegToAnnounce) ? "TeamUnlocked" : "PegUnlocked";
                msgId = isTeam(gameState.pegToAnnounce) ? "TeamUnlockedMsg" : "PegUnlockedMsg";
                index = gameState.pegToAnnounce;
            }
            else
            {
                spriteSheet = boardThumbnails;
                titleId = "WorldUnlocked";
                msgId = "WorldUnlockedMsg";
                index = gameState.worldToAnnounce;
            }
            Rectangle iconRect;
            // An index past the sheet's entries falls back to the first icon instead of throwing.
            try
            {
                iconRect = spriteSheet.SourceRectangle(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                iconRect = spriteSheet.SourceRectangle(0);
            }
            drawIconMessage(spriteSheet.Texture, iconRect, titleId, msgId);
        }

        /// <summary>
        /// Perfect is checked before solved, so a perfect run never shows the plain complete text.
        /// </summary>
        string completionMessage(GameState gameState)
        {
            if (gameState.Progress.AllPuzzlesPerfect())
                return "WellDonePerfect";
            if (gameState.Progress.AllPuzzlesSolved())
                return "WellDoneComplete";
            return "WellDoneIncomplete";
        }

        /// <summary>
        /// Draws the scrolling end-of-game summary: a stream of world headers, peg thumbnails and
        /// puzzle rows, followed by a completion message. Entries above the screen are skipped but
        /// still advance y, and the loop stops at the screen bottom.
        /// </summary>
        void drawScrollingStats(GameState gameState)
        {
            HAlignment halign = HAlignment.centre;
            VAlignment valign = VAlignment.top;
            Rectangle square = sf.SourceRect("thumbnail-border");
            int centreX = screenRect.Center.X;
            // The first entry starts at the screen centre and moves up one pixel for each unit of
            // scrollFrames.
            int y = screenRect.Center.Y - scrollFrames;
            int numPuzzles = gameState.layouts.NumLayouts(GameMode.puzzle);
            // l counts puzzles, w worlds and p pegs. Each pass emits one entry, and the checks
            // below decide which kind comes next.
            int l = 0, w = 0, p = 0;
            while(y < screenRect.Bottom && l < numPuzzles + 1)
            {
                int lineHeight = resultsFont[0].LineSpacing;
                // After the last puzzle, the message is pushed half a screen down but never placed
                // above a quarter of the GUI height, so it stops there once scrolled far enough.
                // The A button icon is drawn beneath it only while it is held at that position,
                // and l++ then ends the loop.
                if (l == numPuzzles)
                {
                    // End of Game
                    int minY = guiRect.Height / 4;
                    y += screenRect.Height / 2;
                    if (y < minY)
                        y = minY;
                    Rectangle completionRect = minGuiRect;
                    completionRect.Y = y;
                    int height = sf.FlowStringBordered(translate(completionMessage(gameState)), resultsFont, highlightTextColour, halign, valign, completionRect);
                    if (y == minY)
                    {
                        y += height;
                        sf.AlignSprite("A", halign, valign, centreX, y, Color.White);
                    }
                    l++;
                }
                else if (w == l / PuzzleConfig.numLayoutsPerBoard)
                {
                    // Worlds
                    y += lineHeight;
                    if (y + lineHeight > screenRect.Top)
                        sf.AlignStringBordered(translate(boardThumbnails.orderedNames[w]), resultsFont, highlightTextColour, halign, valign, centreX, y);
                    w++;
                    y += lineHeight * 2;
                }
                else if (p == l * 4 / PuzzleConfig.numLayoutsPerBoard)
                {
                    // Pegs
                    Rectangle frame = pegThumbnails.SourceRectangle(p % pegThumbnails.orderedNames.Length);
                    if (y + frame.Height > screenRect.Top)
                    {
                        sf.AlignSprite(square, HAlignment.centre, VAlignment.top, centreX, y, Color.White);
                        const int slopY = 2;
                        Color colour = gameState.Progress.IsPegUnlocked(p) ? Color.White : lockedColour;
                        sb.Draw(pegThumbnails.Texture, new Vector2(centreX - frame.Width / 2, y + slopY), frame, colour);
                    }
                    p++;
                    y += lineHeight + square.Height;
                }
                else
                {
                    // Puzzles
                    if (y + lineHeight * 2 > screenRect.Top)
                    {
                        int centreShift = lineHeight / 4;
                        const int slopY = 34;
                        sf.AlignStringBordered(puzzleLabels[l], resultsFont, highlightTextColour, HAlignment.right, valign, centreX - centreShift, y);
                        int x = centreX + centreShift;
                        int iconY = y + slopY;
                        int starRating = gameState.Progress.GetStats(GameMode.puzzle, l).unlocked ? gameState.Progress.GetStarRating(l) : -1;
                        drawStars(starRating, x, iconY);
                    }
                    l++;
                    y += lineHeight * 2;
                }
            }
        }

        /// <summary>
        /// Results page: writes the current run, personal best and best possible values into the
        /// cached stat arrays, then draws three centred rows (moves, sweep, stars) twice, once for
        /// the outline and once for the fill.
        /// </summary>
        void drawGameStats(GameState gameState, GameConfiguration gameConfig)
        {
            BoardState board = gameState.boardState;
            PlayerStats stats = gameState.Stats;
            Layout layout = gameState.layout;
            moveStats[1] = format(board.NumMoves);
            // Personal bests show '-' until the layout has been solved.
            moveStats[3] = stats.solved ? format(stats.bestMoves) : "-";
            moveStats[5] = format(layout.info.minMoves);
            jumpStats[1] = format(board.BestSweepLength);
            jumpStats[3] = stats.solved ? format(stats.bestSweep) : "-";
            jumpStats[5] = format(layout.info.maxSweep);
            int personalStars = gameState.Progress.GetStarRating(gameConfig.layoutIndex);
            // Score stars are computed from this run's moves and best sweep; personal stars come
            // from saved progress.
            int scoreStars = PlayerProgress.StarRating(gameState.layout, gameState.boardState.NumMoves, gameState.boardState.BestSweepLength);
            arrayStars(starStats, 1, scoreStars);
            arrayStars(starStats, 6, personalStars);
            // The first row starts lineSpace (1.5 number lines) above the box centre; each later
            // row moves down by the height AlignStrings returns.
            int lineSpace = osdNumbersFont[0].LineSpacing * 3 / 2;

            Rectangle messageRect = drawTitledMessageBox("SuccessStats", minGuiRect.Height / 3, VAlignment.middle);

            for (int n = 0; n < 2; n++)
            {
                int y = messageRect.Center.Y - lineSpace;
                Color c = (n == 0) ? Color.Black : messageTextColour;
                y += sf.AlignStrings(moveStats, statPageFonts[n], c, HAlignment.centre, VAlignment.middle, centre.X, y);
                y += sf.AlignStrings(jumpStats, statPageFonts[n], c, HAlignment.centre, VAlignment.middle, centre.X, y);
                sf.AlignStrings(starStats, statStarFonts[n], c, HAlignment.centre, VAlignment.middle, centre.X, y);
            }
        }

        /// <summary>
        /// Controller diagram with four translated labels placed at fixed pixel offsets from the
        /// centre of the diagram box.
        /// </summary>
        void drawControls()
        {
            Rectangle controlsRect = sf.SourceRect("controls");
            Rectangle messageRect = drawTitledMessageBox("Controls", controlsRect.Height, VAlignment.top);
            sf.AlignSprite("controls", HAlignment.centre, VAlignment.middle, messageRect, Color.White);
            // A scalar of 1 leaves the offsets at their pixel values.
            const int scalar = 1;
            object[,] xyStr = new object[,] { { 0, -185 * scalar, "StartFunction" }, { -200 * scalar, -122 * scalar, "LStickFunction" }, { 200 * scalar, -122 * scalar, "BFunction" }, { 160 * scalar, 113 * scalar, "RStickFunction" } };
            for (int n = 0; n < xyStr.GetLength(0); n++)
            {
                int x = messageRect.Center.X + (int)xyStr[n, 0];
                int y = messageRect.Center.Y + (int)xyStr[n, 1];
                string s = (string)xyStr[n, 2];
                sf.AlignStringBordered(translate(s), smallPlain, Color.White, HAlignment.centre, VAlignment.middle, x, y);
            }
        }

        /// <summary>
        /// Picks the tutorial hint id from the board and solver state. Once solved there is no
        /// hint; when the solver reports a needed undo it gives the undo hint; otherwise it gives a
        /// select or jump hint, with separate ids for a board of 3 pegs.
        /// </summary>
        string selectTutorialMessage(BoardState boardState, LayoutSolver.State tutorialState)
        {
            if (boardState.Suceeded())
                return "";
            if (tutorialState == LayoutSolver.State.shouldUndo)
                return "IfStuckUseB";
            if (boardState.NumPegs == 3)
                return (tutorialState == LayoutSolver.State.shouldJump) ? "JumpWithRight" : "SelectWithLeft";
            return (tutorialState == LayoutSolver.State.shouldJump) ? "JumpPegLeft" : "SelectRightPeg";
        }

        /// <summary>
        /// Shows the page's own message above a right-aligned Continue prompt, keeping clear the
        /// height the prompt used.
        /// </summary>
        void drawTutorialMessage(PageInfo currentPage)
        {
            Rectangle controllerRect = sf.SourceRect("con-no-sticks");
            Rectangle messageRect = drawMessageBox(controllerRect.Height, VAlignment.bottom);
            int contHeight = sf.AlignStringBordered(translate("AContinue"), promptFont, highlightTextColour, HAlignment.right, VAlignment.bottom, messageRect);
            messageRect.Height -= contHeight;
            sf.FlowStringBordered(translate(currentPage.message), tutorialFont, tutorialColor, HAlignment.centre, VAlignment.middle, messageRect);
        }

        void drawTutorial(PageInfo currentPage, GameState gameState)
        {
            // A page message overrides the computed hint, and an empty result draws nothing.
            string id = currentPage.message;
            if (id == "")
                id = selectTutorialMessage(gameState.boardState, gameState.TutorialState);

            if (id != "")
            {
                Rectangle controllerRect = sf.SourceRect("con-no-sticks");
                Rectangle aRect = sf.SourceRect("A");
                Rectangle messageRect = drawMessageBox(controllerRect.Height, VAlignment.bottom);
                // Leave space for Continue prompt when it gets animated
                if (id == "Watch")
                {
                    messageRect.Height -= aRect.Height;
                    sf.FlowStringBordered(translate(id), tutorialFont, tutorialColor, HAlignment.centre, VAlignment.middle, messageRect);
                }
                else
                {
                    drawAnimatedController(gameState.TutorialState, ref controllerRect, ref messageRect);
                    messageRect.Height -= aRect.Height;
                    messageRect.Inflate(-controllerRect.Width / 2, 0);
                    messageRect.Offset(controllerRect.Width / 2, 0);
                    sf.FlowStringBordered(translate(id), tutorialFont, tutorialColor, HAlignment.centre, VAlignment.middle, messageRect);
                }
            }
        }

        /// <summary>
        /// Draws the controller and highlights the stick or button the hint refers to. In each
        /// 60-frame cycle the highlight circle shows for the first 30 frames. The relevant stick
        /// top wiggles by up to a quarter of its width: along x on frames 61 to 119 of each
        /// 120-frame cycle, and along y otherwise.
        /// </summary>
        void drawAnimatedController(LayoutSolver.State tutorialState, ref Rectangle controllerRect, ref Rectangle messageRect)
        {
            sf.AlignSprite(controllerRect, HAlignment.left, VAlignment.middle, messageRect, Color.White);
            Rectangle stickRect = sf.SourceRect("stick-top");
            // At frame 15 of 60 the angle is π/2, which gives a wiggle of stickRect.Width / 4.
            int wiggle = (int)((stickRect.Width / 4) * Math.Sin((frameCount % 60) * 2 * (float)Math.PI / 60f));
            bool active = (frameCount % 60) < numLockJiggleFrames;
            int controllerLeft = messageRect.Left;
            int controllerBottom = messageRect.Center.Y + controllerRect.Height / 2;
            // Pixel offsets of the left stick, right stick and B button, measured from the
            // controller sprite's left and bottom edges.
            int selectShiftX = 57, selectShiftY = 127, shiftX = 158, shiftY = 86;
            int selectStickX = controllerLeft + selectShiftX, selectStickY = controllerBottom - selectShiftY;
            int stickX = controllerLeft + shiftX, stickY = controllerBottom - shiftY;
            int xWiggle = ((frameCount % 120) > 60) ? wiggle : 0;
            int yWiggle = ((frameCount % 120) > 60) ? 0 : wiggle;
            if (tutorialState == LayoutSolver.State.shouldUndo)
            {
                if (active)
                {
                    int btnX = controllerLeft + 213;
                    int btnY = controllerBottom - 127;
                    sf.AlignSprite("button-circle", HAlignment.centre, VAlignment.middle, btnX, btnY, Color.White);
                }
            }
            else if (tutorialState == LayoutSolver.State.shouldSelect)
            {
                if (active)
                {
                    sf.AlignSprite("stick-circle", HAlignment.centre, VAlignment.middle, selectStickX, selectStickY, Color.White);
                }
                selectStickX += xWiggle;
                selectStickY += yWiggle;
            }
            else if (tutorialState == LayoutSolver.State.shouldJump)
            {
                if (active)
                {
                    sf.AlignSprite("stick-circle", HAlignment.centre, VAlignment.middle, stickX, stickY, Color.White);
                }
                stickX += xWiggle;
                stickY += yWiggle;
            }
            // Stick tops are drawn last, over any highlight circle.
            sf.AlignSprite(stickRect, HAlignment.centre, VAlignment.middle, selectStickX, selectStickY, Color.White);
            sf.AlignSprite(stickRect, HAlignment.centre, VAlignment.middle, stickX, stickY, Color.White);
        }

        /// <summary>
        /// Volume sliders page: a title bar, then one boxed row per option holding its name and an
        /// 11-segment bar built from base, body, head and blank sprites.
        /// </summary>
        void drawOptions(PageInfo currentPage, GameState gameState)
        {
            PlayerOptions options = gameState.options;
            int currentItem = currentPage.currentItem;
            int optionCount = currentPage.links.Count;
            Rectangle maskRect = sf.SourceRect("plain-mask");
            Rectangle blankRect = sf.SourceRect("volume-item-blank");
            Rectangle unselRect = sf.SourceRect("volume-item-unsel");
            Rectangle unselHeadRect = sf.SourceRect("volume-item-unselhead");
            Rectangle selBaseRect = sf.SourceRect("volume-item-selbase");
            Rectangle selBodyRect = sf.SourceRect("volume-item-selbody");
            Rectangle selHeadRect = sf.SourceRect("volume-item-selhead");
            int maskInflate = (messageFont[0].LineSpacing / 2);
            // Centres the 11-segment bar on screen (thumbOffsetX is 11).
            int leftSpace = (screenRect.Width - thumbOffsetX * blankRect.Width) / 2;
            
            Rectangle optionRect = minGuiRect;
            optionRect.Height = messageTitleFont[0].LineSpacing + 2 * maskInflate;
            sf.ExpandSprite(maskRect, optionRect);
            sf.AlignStringBordered(translate(currentPage.id), messageTitleFont, highlightTextColour, HAlignment.left, VAlignment.middle, leftSpace, optionRect.Center.Y);
            // Each option box is tall enough for a list title line, the bar and padding; h1 is the
            // inner text area.
            optionRect.Y = optionRect.Bottom + maskInflate;
            optionRect.Height =
                listTitleFont[0].LineSpacing +
                blankRect.Height +
                3 * maskInflate;
            
            Rectangle h1 = optionRect;
            h1.Inflate(-maskInflate * 2, -maskInflate);

            for (int i = 0;i < optionCount;++i)
            {
                string option = translate(currentPage.links[i]);
                bool selected = (i == currentItem);
                var textColour = selected ? highlightTextColour : disabledTextColour;

                // Option Box
                sf.ExpandSprite(maskRect, optionRect);
                sf.AlignStringBordered(option, listTitleFont, highlightTextColour, HAlignment.left, VAlignment.top,
                    selected ? menuJiggleOffset(h1) : h1);

                int x = leftSpace;
                int y = h1.Y + listTitleFont[0].LineSpacing + maskInflate;

                int volume = options.VolumesDb[i];
                int range = thumbOffsetX;
                // Maps volume in dB from the range -30..0 to segment 0..10: -30 gives 0, -15 gives
                // 5 and 0 gives 10.
                int activeIndex = (range - 1) * (volume + 30) / 30;

                Rectangle baseRect = selected ? selBaseRect : unselRect;
                Rectangle bodyRect = selected ? selBodyRect : unselRect;
                Rectangle headRect = selected ? selHeadRect : unselHeadRect;
                for (int n = 0; n < range; x += blankRect.Width, n++)
                {
                    Rectangle thumb;
                    // The head sprite at the active segment takes priority over the base at
                    // segment 0; segments after the head are blank and those before it are body.
                    if (n == activeIndex)
                        thumb = headRect;
                    else if (n == 0)
                        thumb = baseRect;
                    else if (n > activeIndex)
                        thumb = blankRect;
                    else
                        thumb = bodyRect;
                    sf.AlignSprite(thumb, HAlignment.left, VAlignment.top, x, y, Color.White);
                    // Numbers are drawn only under the first, last and active segments. The active
                    // one uses the larger body font and jiggles when selected.
                    if (n != 0 && n != (range - 1) && n != activeIndex)
                        continue;
                    Rectangle textRect = thumb;
                    textRect.X = x; textRect.Y = y;
                    if (n == activeIndex)
                    {
                        if (selected)
                            textRect = listJiggleOffset(textRect);
                        sf.AlignStringBordered(format(n), listBodyFont, highlightTextColour, HAlignment.centre, VAlignment.middle, textRect);
                    }
                    else
                        sf.AlignStringBordered(format(n), listTitleFont, textColour, HAlignment.centre, VAlignment.middle, textRect);
                }
                // The next box starts below this one, plus a half-line gap.
                int optionOffset = optionRect.Height + maskInflate;
                optionRect.Y += optionOffset;
                h1.Y += optionOffset;
            }
        }

        /// <summary>
        /// Logo at the top of a box three quarters of the GUI height, with the message flowed in
        /// the space below it.
        /// </summary>
        void drawNagScreen(PageInfo p)
        {
            Rectangle messageRect = drawMessageBox(guiRect.Height * 3 / 4, VAlignment.middle);
            Rectangle logoRect = sf.SourceRect("logo-upsell");
            sf.AlignSprite(logoRect, HAlignment.centre, VAlignment.top, messageRect, Color.White);
            messageRect.Y += logoRect.Height;
            messageRect.Height -= logoRect.Height;
            sf.FlowStringBordered(translate(p.message), messageFont, Color.White, HAlignment.centre, VAlignment.middle, messageRect);
        }

        /// <summary>
        /// Memoised String.Format with one argument; an identical format/argument pair returns the
        /// same string instance from formatCache.
        /// </summary>
        string format(string formatString, string param1)
        {
            FormatParams k = new FormatParams { format = formatString, param1 = param1 };
            string s;
            if (!formatCache.TryGetValue(k, out s))
            {
                s = String.Format(formatString, param1);
                formatCache.Add(k, s);
            }
            return s;
        }

        /// <summary>
        /// Memoised int-to-string conversion, keyed by the value.
        /// </summary>
        string format(int i)
        {
            string s;
            if (!intCache.TryGetValue(i, out s))
            {
                s = i.ToString();
                intCache.Add(i, s);
            }
            return s;
        }

        /// <summary>
        /// Opens the sprite batch and the first pass of the sprite shader around one page's
        /// drawing. The fileBrowser page instead draws the page at position currentItem in the
        /// pages dictionary's value order. It then prints that page's index, the page count, its id
        /// and its type at the bottom-left, once in black with the border face and again in
        /// magenta.
        /// </summary>
        public void Draw(PageInfo currentPage, GameState gameState, GameConfiguration gameConfig, Dictionary<string, PageInfo> pages)
        {
            // Deferred sorting draws sprites in call order, so later calls overlay earlier ones;
            // the layering throughout doDraw relies on that.
            sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteEffect.Begin();
            spriteEffect.CurrentTechnique.Passes[0].Begin();
            if (currentPage.type == PageType.fileBrowser)
            {
                var pg = pages.Values.ElementAt(currentPage.currentItem);
                doDraw(pg, gameState, gameConfig, pages);
                string txt = String.Format("Page {0}/{1}, {2} / {3}", currentPage.currentItem, pages.Count, pg.id, pg.type);
                sf.AlignString(txt, messageFont[0], Color.Black, HAlignment.left, VAlignment.bottom, screenRect);
                sf.AlignString(txt, messageFont[1], Color.Magenta, HAlignment.left, VAlignment.bottom, screenRect);
            }
            else
            {
                doDraw(currentPage, gameState, gameConfig, pages);
            }
            // The batch ends before the shader pass and effect are ended, the reverse of the order
            // they began in.
            sb.End();
            spriteEffect.CurrentTechnique.Passes[0].End();
            spriteEffect.End();
        }

        /// <summary>
        /// Draws one page in layers: the page-specific content first, then the shared prompts and
        /// stat bar, which hide themselves once their slide counters reach 0, then the full-screen
        /// overlays.
        /// </summary>
        void doDraw(PageInfo p, GameState gameState, GameConfiguration gameConfig, Dictionary<string, PageInfo> pages)
        {
            switch (p.type)
            {
                case PageType.list:
                    switch (p.id)
                    {
                        // List pages are told apart by id; any list other than the puzzle and
                        // world menus is drawn as the peg list, unlocked per peg index.
                        case "PuzzleMenu":
                            drawList(p, gameConfig.IsLayoutUnlocked, drawPuzzleThumbF, drawPuzzleCaptionF, drawPuzzleInfoF, drawLockedPuzzleInfoF, gameState, gameConfig);
                            break;
                        case "WorldMenu":
                            drawList(p, gameConfig.IsSectionUnlocked, drawWorldThumbF, drawWorldCaptionF, drawWorldInfoF, drawLockedWorldInfoF, gameState, gameConfig);
                            break;
                        default:
                            drawList(p, gameState.Progress.IsPegUnlocked, drawPegThumbF, drawPegCaptionF, drawPegInfoF, drawLockedPegInfoF, gameState, gameConfig);
                            break;
                    }
                    break;
                case PageType.menu:
                case PageType.logo:
                    drawMenu(p.links, p.currentItem, pages);
                    break;
                case PageType.results:
                    drawGameStats(gameState, gameConfig);
                    break;
                case PageType.info:
                    drawInfo(p.id, p.message);
                    break;
                case PageType.message:
                case PageType.saveFailed:
                    drawMessage(p.id, p.message);
                    break;
                case PageType.unlock:
                    drawUnlockMessage(gameState);
                    break;
                case PageType.results2:
                    drawScrollingStats(gameState);
                    break;
                case PageType.tutorial:
                    drawTutorial(p, gameState);
                    break;
                case PageType.tutorialMessage:
                    drawTutorialMessage(p);
                    break;
                case PageType.controls:
                    drawControls();
                    break;
                case PageType.sliders:
                    drawOptions(p, gameState);
                    break;
                case PageType.nagScreen:
                    drawNagScreen(p);
                    break;
                // Unhandled page types draw only the shared layers below.
                default:
                    break;
            }

            drawPrompts(p);
            drawOsd(gameState, gameConfig);
            showFps();
            showSafeFrame();

            if (p.type == PageType.debugMenu)
            {
                drawDebugMenu(p.links, p.currentItem);
            }

            if (p.type == PageType.fadeOut)
            {
                // Black overlay whose alpha grows by 16 per step of currentItem: 0 gives 1, 10
                // gives 161, and 16 or more gives 255.
                byte alpha = (byte)Math.Min(255, 16 * p.currentItem + 1);
                sb.Draw(whitePixelTexture, this.screenRect, new Color(Color.Black, alpha));
            }
            if (p.type == PageType.blankOut)
            {
                // Opaque black over the whole screen.
                sb.Draw(whitePixelTexture, this.screenRect, Color.Black);
            }
        }

        void drawDebugMenu(List<string> items, int currentItem)
        {
        }

        /// <summary>
        /// Empty; Update still calls it every frame.
        /// </summary>
        void updateFps(GameTime gameTime)
        {
        }

        void showFps()
        {
        }

        void showSafeFrame()
        {
        }
    }
}
