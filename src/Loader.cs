/*
 * Loads all game assets in steps and reports progress: enumerating a Loader runs GetEnumerator. It
 * loads the thumbnail sprite sheets first, then audio, layouts, holes, default cameras, sky,
 * boards, peg pools, cursors, particles, gui data and render targets, and finally builds one Scene
 * per board. Each yielded float is the fraction of steps done, ending with 1. Fields stay null and
 * lists stay empty until enumeration passes the step that fills them, so accessors such as
 * NumBoards, Board or Scene need the caller to have iterated far enough. Boards, skies, cameras
 * and camera animations are parallel lists indexed by board.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using PipelineObjects;
using solitaire.gui;

namespace solitaire {
    /// <summary>
    /// Because the whole game is constructed from precached elements, loading is complicated.
    /// Assets are loaded from named asset lists.
    /// </summary>
    class Loader : IEnumerable<float> {
        /// <summary>
        /// Number of model instances created for each peg type's pool.
        /// </summary>
        public const int maxPegs = 32;
        /// <summary>
        /// Number of hole instances created, all built from one loaded hole model.
        /// </summary>
        public const int maxHoles = 33;

        public AudioManager sounds;
        public LayoutLibrary layouts;
        public RenderTarget2D shadowRenderTarget;
        public RenderTarget2D reflectionRenderTarget;
        public GameModel cursor;
        public GameModel moveCursor;
        public GameModel hintCursor;
        public Particles.ParticleSystem appearParticles;
        public Particles.ParticleSystem disappearParticles;
        public Particles.ParticleSystem winParticles;
        public SpriteSheet guiSprites;
        public SpriteSheet pegThumbs;
        public SpriteSheet boardThumbs;
        public CompositeCamera sharedCamera;
        public Dictionary<string, PageInfo> guiPages;
        public Dictionary<string, string> translations;

        public readonly ContentManager content;
        private GraphicsDevice gd;

        /// <summary>
        /// loadedItems counts progress() calls; totalItems is set at the start of GetEnumerator to
        /// the exact number of those calls.
        /// </summary>
        int loadedItems;
        int totalItems;

        /// <summary>
        /// boards, skies, cameras and cameraAnimations each get one entry per board name, in
        /// boardThumbs.orderedNames order, so one index addresses all four.
        /// </summary>
        private List<GameModel> boards = new List<GameModel>();
        private List<GameModel> skies = new List<GameModel>();
        /// <summary>
        /// One pool of maxPegs models per peg name, in pegThumbs order; a peg that fails to load
        /// reuses the first pool.
        /// </summary>
        private List<GameModel[]> pegs = new List<GameModel[]>();
        private List<GameModel> holes = new List<GameModel>();

        private List<Scene> scenes = new List<Scene>();
        private List<Dictionary<string, Camera>> cameras = new List<Dictionary<string, Camera>>();

        // Animation data specifies cameras and peg animations.
        private List<AnimationData> cameraAnimations = new List<AnimationData>();
        public readonly BoardAnimator boardAnimator = new BoardAnimator();

        public Loader(ContentManager content, GraphicsDevice gd) {
            this.content = content;
            this.gd = gd;
        }

        /// <summary>
        /// Both counts come from the sprite sheets loaded at the start of GetEnumerator, so
        /// enumeration must have begun.
        /// </summary>
        public int NumBoards {
            get { return (boardThumbs.orderedNames.Length); }
        }
        
        public int NumPegs {
            get { return (pegThumbs.orderedNames.Length); }
        }

        /// <summary>
        /// Indices wrap around: with 5 boards, Board(7) returns boards[2]; Sky, PegPool and Scene
        /// wrap the same way.
        /// </summary>
        public GameModel Board(int i) {
            return boards[i % boards.Count];
        }

        public GameModel Sky(int i) {
            return skies[i % skies.Count];
        }

        public GameModel[] PegPool(int i) {
            return pegs[i % pegs.Count];
        }

        public List<GameModel> Holes() {
            return holes;
        }

        public Scene Scene(int i) {
            return scenes[i % scenes.Count];
        }

        /// <summary>
        /// Gets the cameras of a board, or those of the last board for a negative index.
        /// </summary>
        public Dictionary<string, Camera> Cameras(int i) {
            // A negative i would give a negative remainder, hence the separate branch returning
            // the last entry.
            if (i >= 0) {
                return cameras[i % cameras.Count];
            }
            return cameras.Last();
        }

        /// <summary>
        /// Gets the camera animations of a board, or those of the last board for a negative index.
        /// </summary>
        public AnimationData CameraAnimations(int i) {
            if (i >= 0) {
                return cameraAnimations[i % cameraAnimations.Count];
            }
            return cameraAnimations.Last();
        }

        /// <summary>
        /// Called while loading to process progress for gui progress bar.
        /// </summary>
        private float progress() {
            // Pre-increments, so the first call reports 1/totalItems and the last call reports
            // totalItems/totalItems = 1.
            return (++loadedItems) / (float) totalItems;
        }

        private GameModel load(string name) {
            // Prefixes the models folder and wraps the loaded Model in a GameModel.
            return GameModel.Create(content.Load<Model>("models\\" + name));
        }

        private static Dictionary<string, object> getTagData(Model model) {
            return model.Tag as Dictionary<string, object>;
        }

        /// <summary>
        /// Loads model for board, and any provided overrides to the camera lists (that come with defaults.)
        /// </summary>
        private void loadBoard(string name,
                                GameModel defaultSky,
                                GameModel[] defaultCameraModels)
        {
            // Adds one entry to each of the four parallel board lists, then applies the default
            // camera models in array order, so a later default replaces same-named cameras and
            // clips from an earlier one.
            boards.Add(load("boards\\" + name));
            skies.Add(defaultSky);

            cameras.Add(new Dictionary<string, Camera>());
            cameraAnimations.Add(new AnimationData(new Dictionary<string, AnimationClip>()));

            foreach (GameModel m in defaultCameraModels) {
                overrideCameras(cameras.Last(), cameraAnimations.Last(), m.tagDict);
            }
        }

        /// <summary>
        /// This is for backwards compatibility with the 360 game where the screen was a little wider,
        /// and who's layouts are dependent on the camera geometry.
        /// </summary>
        private Camera adjustCameraFov(Camera c) {
            // Keeps the distance from the eye to a 1280-pixel-wide image plane fixed and
            // recomputes the field of view for the real back buffer width. Example: fovDegrees 90
            // gives pixelDistance 640; a 1920 back buffer gives 90 * atan(960/640) / atan(640/640)
            // ≈ 90 * 0.983 / 0.785 ≈ 112.6 degrees, while a 1280 buffer returns 90.
            int modelHorzPixels = 1280;
            int deviceHorzPixels = gd.PresentationParameters.BackBufferWidth;
            double pixelDistance = modelHorzPixels / (2 * Math.Tan(c.fovDegrees * Math.PI / 360));
            // deviceHorzPixels / 2 is integer division, so an odd width drops half a pixel.
            float newHorzFov = (float) (c.fovDegrees * Math.Atan((deviceHorzPixels / 2)/pixelDistance)
                            / Math.Atan(modelHorzPixels / 2 / pixelDistance));
            Camera adjusted = c;
            adjusted.fovDegrees = newHorzFov;
            return adjusted;
        }

        /// <summary>
        /// Allows default camera and anymation assets to be overriden and customized,
        /// without adding additional assets as they would just be duplicates.
        /// </summary>
        private void overrideCameras(Dictionary<string, Camera> cameras,
                                    AnimationData animations,
                                    System.Collections.Generic.Dictionary<string, object> tagDict) {
            // Expects the tag dictionary to hold a "cameras" and an "animation" entry; each camera
            // is FOV-adjusted before it replaces or adds its key, and each clip replaces or adds
            // by name.
            var overrideCameras = tagDict["cameras"] as Dictionary<string, Camera>;
            foreach(var kvp in overrideCameras) {
                cameras[kvp.Key] = adjustCameraFov(kvp.Value);
            }

            var overrideAnimations = tagDict["animation"] as AnimationData;
            foreach(var kvp in overrideAnimations.animationClips) {
                animations.animationClips[kvp.Key] = kvp.Value;
            }
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<float> GetEnumerator() {

            //load named assets of the various types
            this.boardThumbs = content.Load<SpriteSheet>(@"models\boards\list");
            this.pegThumbs = content.Load<SpriteSheet>(@"models\pegs\list");

            var boardAssets = this.boardThumbs.orderedNames;
            var pegAssets = this.pegThumbs.orderedNames;

            // Matches every progress() call below: 16 single steps, plus one per board name in the
            // board loop and one per board in the scene loop, plus one per peg name. Example: 5
            // boards and 10 pegs give 36.
            totalItems = boardAssets.Length * 2 + pegAssets.Length + 16;
            yield return progress();

            this.sounds = new AudioManager();
            yield return progress();

            this.layouts = new LayoutLibrary(content);
            yield return progress();

            var hole = load("hole");
            // Every hole instance is created from the single loaded model and uses the
            // ShadowedScene technique.
            for (int i = 0; i < maxHoles; i++) {
                holes.Add(GameModel.Create(hole.model));
                holes.Last().SetTechnique("ShadowedScene");
            }
            yield return progress();

            // Order matters: loadBoard applies these in sequence, so for matching names the slow
            // cameras override the transition cameras, which override the gui cameras.
            var boardDefaults = new GameModel[]{
                load("boards\\default-gui-cameras"),
                load("boards\\default-transition-cameras"),
                load("boards\\default-slow-cameras")
            };
            yield return progress();

            // The same sky model is registered for every board.
            var defaultSky = load("boards\\sky");
            yield return progress();

            foreach (var name in boardAssets) {
                loadBoard(name, defaultSky, boardDefaults);
                yield return progress();
            }

            // Built from the last board's cameras and animations with the viewport aspect ratio,
            // so it has to follow the board loop that fills those lists.
            sharedCamera = new CompositeCamera(cameras.Last(),
                gd.Viewport.Width / (float) gd.Viewport.Height, cameraAnimations.Last());

            // Each peg model takes its animations from this shared provider.
            var animationProvider = load(@"pegs\animations\peg");
            yield return progress();
            foreach (var name in pegAssets) {
                var group = new List<GameModel>(pegAssets.Length);
                try {
                    var peg = load(@"pegs\" + name);
                    peg.UseAnimationsFrom(animationProvider);
                    for (int z = 0; z < maxPegs; ++z) {
                        group.Add(GameModel.Create(peg.model));
                    }
                    pegs.Add(group.ToArray());
                } catch (ContentLoadException) {
                    // Keeps pool indices aligned with pegThumbs names by reusing the first pool,
                    // which requires the first peg to have loaded.
                    pegs.Add(pegs.First());
                }
                yield return progress();
            }

            this.cursor = load(@"cursor");
            yield return progress();
            this.moveCursor = load("move-cursor");
            yield return progress();
            this.hintCursor = load("hint-cursor");
            yield return progress();

            this.appearParticles = new Particles.ParticleSystem(gd,  content, @"particles\peg-appear");
            yield return progress();
            this.disappearParticles = new Particles.ParticleSystem(gd, content, @"particles\peg-disappear");
            yield return progress();
            this.winParticles = new Particles.ParticleSystem(gd, content, @"particles\win");
            yield return progress();

            this.guiPages = content.Load<Dictionary<string, PageInfo>>(@"gui\gui");
            this.translations = content.Load<Dictionary<string, string>>(@"gui\en");
            // Also hands the translation table to DebugMenu.
            DebugMenu.AddTranslations(this.translations);
            yield return progress();

            this.guiSprites = content.Load<SpriteSheet>(@"gui\sprites\sprites");
            yield return progress();

            // Do any AA and lighting pictures at this res. HdrBlendable seems to crash on some machines?
            var pp = gd.PresentationParameters;

            // Both targets match the back buffer size and multisampling; the shadow target stores
            // one float per pixel, the reflection target uses the display format.
            this.shadowRenderTarget = new RenderTarget2D(this.gd,
                                pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Single,
                                pp.MultiSampleType, pp.MultiSampleQuality);

            this.reflectionRenderTarget = new RenderTarget2D(this.gd,
                               pp.BackBufferWidth, pp.BackBufferHeight, 1, gd.DisplayMode.Format,
                               pp.MultiSampleType, pp.MultiSampleQuality);
            yield return progress();

            // Prepare scenes for use in Game.
            List<int> noPegAnimations = new List<int> { 0 };
            // Runs last because every Scene receives sounds, the shared camera and this loader;
            // each board's scene starts from layout 0 of GameMode.none with only peg 0.
            for (int i = 0; i < this.boards.Count; i++) {
                var layoutFormat = layouts.LoadLayout(GameMode.none, 0);
                BoardState state = new BoardState(layoutFormat);
                scenes.Add(new Scene(i, noPegAnimations, state, sharedCamera, gd, this, sounds));

                yield return progress();
            }
            
            // Final value 1, repeated after the last scene step has already reported 1.
            yield return 1;
        }
    }
}
