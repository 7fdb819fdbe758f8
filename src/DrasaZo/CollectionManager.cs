/*
 * Acts as the central hub of the game. It owns the camera matrices, every object collection, the
 * physics world, the options and the split-screen layout, and it passes itself to most collections
 * so they can reach this shared state. After the constructor, LoadContent must be called once per
 * step from 1 to 23. The last step picks the first track of the first cup and loads it. Each
 * frame, Update drives either the game tick or the level-editor tick, and Draw and DrawHUD render
 * one view per human player using the arrays that SetViewports sizes. A level moves through
 * LoadLevel into PreRace, then StartLevel, then polling of LevelFinished and LevelFailed, and ends
 * with FinishLevel or ResetLevel. Some state is read through the static
 * GameStateManagement.ScreenManager.colMan reference rather than through this instance.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.Physics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

namespace DrasaZo
{
    /// <summary>
    /// Holds the per-level and per-frame state shared by the game's collections, editors and
    /// rendering, and sequences the level lifecycle.
    /// </summary>
    public class CollectionManager
    {
        /// <summary>
        /// Edit-mode camera view matrix; Draw takes its own view and projection arguments.
        /// </summary>
        public Matrix view;
        /// <summary>
        /// Full-screen perspective projection built from the screen size passed to the constructor;
        /// SetViewports uses it whenever there are not exactly two human players.
        /// </summary>
        public Matrix proj;
        /// <summary>
        /// Projection for a viewport half the device height, used by SetViewports as activeProj
        /// when exactly two humans share the screen.
        /// </summary>
        public Matrix wideScreen;
        /// <summary>
        /// Projection that Draw combines with each human player's camera; it is only valid after
        /// SetViewports has run.
        /// </summary>
        public Matrix activeProj;

        /// <summary>
        /// Horizontal extent of the playfield that the WorldBoundary overloads and
        /// WithinWorldBoundary clamp or test against; the world starts at 0.
        /// </summary>
        public const float WorldWidth = 200.0f;
        /// <summary>
        /// Vertical extent of the playfield, paired with WorldWidth.
        /// </summary>
        public const float WorldHeight = 200.0f;
        public const float gravity = -25.4f;
        public const int GALDALORHEADS = PlayerCollection.heads - 1;
        public GameOptions options;

        /// <summary>
        /// Cursor coordinates passed to the enemy, collectible and floor editors in TickEdit;
        /// nothing in this class writes them.
        /// </summary>
        public float sSpaceX;
        public float sSpaceY;

        public Vector4 worldLightPosition;

        /// <summary>
        /// Horizontal margin, in pixels, that SetViewports applies when building the HUD safe
        /// rectangles for split screens.
        /// </summary>
        public static int safeX = 40;
        /// <summary>
        /// Vertical margin, in pixels, that SetViewports applies to split-screen safe rectangles.
        /// </summary>
        public static int safeY = 30;

        public GraphicsDevice device;
        /// <summary>
        /// One view-projection matrix per human player. SetViewports sizes the array and Draw fills
        /// it each frame, so SetViewports must run before Draw.
        /// </summary>
        public Matrix[] viewProjs;
        /// <summary>
        /// Camera view matrix per human player, filled by Draw from each player's GetCamera.
        /// </summary>
        public Matrix[] views;
        /// <summary>
        /// Centre of the device viewport in pixels, set during LoadContent step 21.
        /// </summary>
        public Vector2 ViewCenter;

        public int maxLevels { get { return 10; } }

        public int BatchCount = 0;

        public Texture2D trialTex;
        public Texture2D trialLockTex;
        public Texture2D toonLookup;

        public Texture2D controlsTex;

        public Texture2D colourDotTex;

        public CollisionManager collisions;
        public ShaderManager Shaders;

        public World physics;

        public DefaultShadows shadows;
        /// <summary>
        /// Score display and the player collection; the players' InPartyHumanPlayers and
        /// InGamePlayers arrays drive viewports, visibility, HUD and finish logic throughout.
        /// </summary>
        public ScoreDisplay scores; public PlayerCollection players;
        public PlayerHeads heads;
        public EnemyCollection enemies;
        public BulletCollection bullets;
        public CollectibleCollection collectibles;
        public EnemyLayout enemyEditor;
        public CollectibleLayout collectibleEditor;
        public FloorsLayout floorsEditor;
        public FloorsCollection floors;
        public BoomCollection booms;
        public WheelCollection wheels;
        public PlayerItemCollection playerItems;
        public PlayerDecoration playerDecoration;
        public TransparentDecoration transDecoration;
        public Sun sun;
        public Particles particles;
        public Billboards billBoards;
        public Grid Grid;
        public BackGrounds backGround;

        /// <summary>
        /// Copied from Grid.inEditMode in the constructor and at the start of every non-free-look
        /// Update. It switches Update between TickGame and TickEdit and Draw between DrawGame and
        /// DrawEdit.
        /// </summary>
        public bool InEditMode;

        private SpriteBatch spriteBatch;
        public Effect MaskedSpriteShader;

        public int sWidth;
        public int sHeight;

        public MenuGraphics MenuGraphics;

        public Vector3 editCamTargetPos;
        public Vector3 editCamPos;

        /// <summary>
        /// Seconds accumulated toward a one-second window; Update subtracts 1 on each rollover and
        /// keeps the remainder.
        /// </summary>
        private float elapsedTime;
        /// <summary>
        /// Copied into debugValue and reset to zero at each one-second rollover in Update.
        /// </summary>
        private int frameCount;

        public double[] UpdateTimes = new double[20];

        public System.Random rand;
        /// <summary>
        /// Latch for PageUp in ProcessKeys, so that holding the key changes level only once until
        /// it is released.
        /// </summary>
        public bool upLevelBut;
        /// <summary>
        /// Latch for PageDown in ProcessKeys, with the same one-action-per-press behaviour.
        /// </summary>
        public bool downLevelBut;
        /// <summary>
        /// Latch for the C key, which toggles topView once per press.
        /// </summary>
        public bool viewBut;

        /// <summary>
        /// Delta of the most recent non-free-look Update, stored for other code to read.
        /// </summary>
        public float lastDeltaTime = 0.0f;
        public bool IsPaused = false;
        public bool IsFreeLook = false;
        /// <summary>
        /// HUD tint; DrawHUD overwrites it each call with the transition value as alpha.
        /// </summary>
        public Color HUDColour = Color.White.NewWithAlpha(150);

        public Texture2D backgroundTexture;

        /// <summary>
        /// Seconds since StartLevel. It advances in TickGame only while the shop is inactive. In
        /// PreRace, Update starts engines once it is above 0 and switches to Race when its integer
        /// part reaches 4.
        /// </summary>
        public float levelTickCount;

        public Controls controls;

        public AudioManager audioManager;

        public ResultsTable resultsTable;

        /// <summary>
        /// Sine of tickCount with a one-second period, so it swings between -1 and 1; for example,
        /// at tickCount 0.25 it is 1.
        /// </summary>
        public float aniVector = 0.0f;

        public float saturation = 1.0f;

        /// <summary>
        /// Starts with four entries, but SetViewports replaces it with an array sized to the number
        /// of human players.
        /// </summary>
        public Viewport[] viewPorts = new Viewport[4];
        /// <summary>
        /// HUD safe rectangle per human slot; it keeps its length of 4 and is filled by
        /// SetViewports for the slots in use.
        /// </summary>
        public Rectangle[] safeRects = new Rectangle[4];
        /// <summary>
        /// Full screen rectangle of each human viewport, indexed like safeRects.
        /// </summary>
        public Rectangle[] rects = new Rectangle[4];
        public Texture2D[] awards = new Texture2D[3];

        public StorageDevice storageDevice = null;

        public bool isTrial = false;

        public Texture2D[] ccTexs = new Texture2D[3];

        public PartyHUD PartyHUD;

        public Shop Shop = new Shop();

        public DancingGaldalorRenderer DancingGaldalors;

        public GameStateManagement.ScreenManager ScreenManager;

        public GhostRacer trackGhost = new GhostRacer();

        /// <summary>
        /// Seconds elapsed since a finish condition was met. LevelFinished adds the frame delta
        /// while the condition holds and reports the end once this passes 3. LevelFailed also
        /// requires it to exceed 3, and StartLevel zeroes it.
        /// </summary>
        public float levelFinishTickCount = 0.0f;

        public bool exit = false;

        /// <summary>
        /// Total seconds of non-free-look updates; it drives aniVector and is never reset here.
        /// </summary>
        public float tickCount = 0.0f;

        /// <summary>
        /// Reused by Draw for each human camera to test AI players and race-line targets against
        /// that camera's frustum.
        /// </summary>
        BoundingFrustum boundingFrustum = new BoundingFrustum(Matrix.Identity);

        /// <summary>
        /// Builds the projections, sprite batch, options, collision grid, physics world and all
        /// collections; textures and content come later through LoadContent. Several collections
        /// receive this instance, so the fields they read must already be assigned before they are
        /// constructed.
        /// </summary>
        public CollectionManager(GameStateManagement.ScreenManager screenManager, Game game ,GraphicsDevice device, int screenWidth, int screenHeight)
        {
            this.ScreenManager = screenManager;

            this.device = device;

            upLevelBut = false;
            downLevelBut = false;

            // Takes the audio manager from the static Game1 field, so that field must be set
            // before this constructor runs.
            audioManager = BelbeTro.Game1.audioManager;

            sWidth = screenWidth;
            sHeight = screenHeight;

            float fov = MathHelper.PiOver4;


            float nearClip = 1.0f;
            float farClip = 1500.0f;

            // The cast avoids integer division; for example, 1280 by 720 gives an aspect ratio of
            // about 1.78.
            float aspectRatio = (float)screenWidth / (float)screenHeight;

            this.proj = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearClip, farClip);

            // Aspect ratio for a viewport of full width and half height; for example, a 1280 by
            // 720 viewport gives 1280 / 360 = about 3.56, matching the two-player top and bottom
            // split.
            aspectRatio = device.Viewport.Width / (device.Viewport.Height / 2.0f);

            this.wideScreen = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearClip, farClip);

            // Places the editor camera at its start position before any content is loaded.
            ResetEditCam();

            spriteBatch = new SpriteBatch(device);

            options = new GameOptions();

            collisions = new CollisionManager(50 * 5, 50 * 5, 5);
            this.Grid = new Grid(device, "Content\\img\\grid");
            this.Shaders = new ShaderManager();

            // The physics world gets its own gravity vector here, pointing down the Y axis.
            physics = new World(Vector2.UnitY * -15f, 6);

            rand = new System.Random();

            MenuGraphics = new MenuGraphics();

            this.PartyHUD = new PartyHUD(device);

            scores = new ScoreDisplay();

            particles = new Particles(game);

            shadows = new DefaultShadows(device, this);

            wheels = new WheelCollection(device, "Content\\Wheels", PlayerCollection.MaxPlayers, this);
            players = new PlayerCollection(device, "Content\\Fighters", PlayerCollection.MaxPlayers, this);

            heads = new PlayerHeads(device);

            controls = new Controls();

            backGround = new BackGrounds(device);

            enemies = new EnemyCollection(device, "Content\\Enemies", 100, this);

            bullets = new BulletCollection(device, "Content\\bullets", 100, this);

            collectibles = new CollectibleCollection(device, "Content\\collectibles", 100, this);

            booms = new BoomCollection(device, "Content\\Boom", 200, this);
            playerItems = new PlayerItemCollection(device, "Content\\PlayerItems", this);
            playerDecoration = new PlayerDecoration(device, this);

            transDecoration = new TransparentDecoration(device, this);

            billBoards = new Billboards(device);

            sun = new Sun();

            enemyEditor = new EnemyLayout(this);
            collectibleEditor = new CollectibleLayout(this);
            floorsEditor = new FloorsLayout(this);

            floors = new FloorsCollection(device, "Content\\Floor", 500, this);

            // Takes the initial edit-mode flag from Grid so that the first Update and Draw choose
            // the right path.
            this.InEditMode = this.Grid.inEditMode;

            resultsTable = new ResultsTable();
        
            DancingGaldalors = new DancingGaldalorRenderer();

            worldLightPosition = new Vector4(15, 10, 10, 1.0f);
            
        }


        /// <summary>
        /// Puts both the editor camera and its target at (100, 100, 240), which is above the centre
        /// of the 200 by 200 world; 600 * 0.4 gives the height.
        /// </summary>
        public void ResetEditCam()
        {
            editCamPos = new Vector3(100, 100, 600 * 0.4f);
            editCamTargetPos = new Vector3(100, 100, 600 * 0.4f);
        }
        /// <summary>
        /// Loads content in numbered steps so the caller can spread loading over several calls.
        /// Step 1 and any number outside 2 to 23 do nothing. The order matters: step 23 reads
        /// options.Tracks, loaded in step 22, and LoadLevel uses the background, floors, enemy and
        /// collectible editors loaded in earlier steps.
        /// </summary>
        public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content, int step)
        {
            switch (step)
            {
                case 1:
                    break;

                case 2:
                    // Assigns the toon lookup texture through the static colMan reference rather
                    // than through this instance.
                    GameStateManagement.ScreenManager.colMan.toonLookup = content.Load<Texture2D>("Content\\Img\\Toon");

                    this.backgroundTexture = content.Load<Texture2D>("Content\\Img\\background");

                    // Award textures indexed 0 to 2 as bronze, silver and gold.
                    this.awards[0] = content.Load<Texture2D>("Content\\Img\\AwardBronze");
                    this.awards[1] = content.Load<Texture2D>("Content\\Img\\AwardSilver");
                    this.awards[2] = content.Load<Texture2D>("Content\\Img\\AwardGold");

                    this.trialTex = content.Load<Texture2D>("Content\\Img\\TrialStamp");
                    this.trialLockTex = content.Load<Texture2D>("Content\\Img\\TrialLock");

                    // Three textures kept in ccTexs, indexed 0 to 2.
                    this.ccTexs[0] = content.Load<Texture2D>("Content\\Img\\CC250");
                    this.ccTexs[1] = content.Load<Texture2D>("Content\\Img\\CC500");
                    this.ccTexs[2] = content.Load<Texture2D>("Content\\Img\\CC1000");

                    this.colourDotTex = content.Load<Texture2D>("Content/Img/PlayerColour");

                    break;

                case 3:
                    Shaders.LoadContent(content);
                    MaskedSpriteShader = content.Load<Effect>("Content\\Shaders\\SpriteBatchMasking");
                    break;

                case 4:
                    backGround.LoadContent(content);
                    break;
                case 5:
                    wheels.LoadContent(content);
                    break;
                case 6:
                    players.LoadContent(content);
                    break;
                case 7:
                    this.resultsTable.LoadContent(content);
                    this.PartyHUD.LoadContent(content);
                    controlsTex = content.Load<Texture2D>("Content\\Instruct\\0-0");
                    break;
                case 8:
                    shadows.LoadContent(content);
                    this.scores.LoadContent(content);
                    break;
                case 9:
                    particles.LoadContent(content);
                    break;
                case 10:
                    MenuGraphics.Load(content);
                    break;
                case 11:
                    enemies.LoadContent(content);
                    this.enemyEditor.LoadContent();
                    break;
                case 12:
                    bullets.LoadContent(content);
                    break;
                case 13:
                    collectibles.LoadContent(content);
                    this.collectibleEditor.LoadContent();
                    break;
                case 14:
                    heads.LoadContent(content);
                    break;
                case 15:
                    floors.LoadContent(content);
                    this.floorsEditor.LoadContent();
                    break;
                case 16:
                    booms.LoadContent(content);
                    break;
                case 17:
                    sun.LoadContent(content);
                    break;
                case 18:
                    playerItems.LoadContent(content);
                    playerDecoration.LoadContent(content);
                    transDecoration.LoadContent(content);
                    break;
                case 19:
                    billBoards.LoadContent(content);
                    break;
                case 20:
                    DancingGaldalors.LoadContent(content);
                    break;
                case 21:
                    // Viewport centre uses integer division; for example, a 1280 by 720 viewport
                    // gives (640, 360).
                    ViewCenter = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                    Shop.LoadContent(content);
                    break;
                case 22:
                    options.LoadContent(content);
                    break;
                case 23:
                    // Selects the first cup and its first track as the starting level, then loads
                    // it, which leaves the state at PreRace unless it is Breeding.
                    options.CurrentCup = options.Tracks.RaceCups[0];
                    options.CurrentLevel = options.CurrentCup.Tracks[0];
                    LoadLevel();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Ends the current race for every in-game player, empties the level and loads the current
        /// level again. StartLevel is not called here, so the level timers stay as they were until
        /// it is.
        /// </summary>
        public void ResetLevel()
        {
            EndGame();
            ClearLevel();
            LoadLevel();
        }

        /// <summary>
        /// Empties every per-level collection and the physics world, and resets the collision
        /// manager with true; LoadLevel refills them.
        /// </summary>
        private void ClearLevel()
        {
            enemies.Reset();
            bullets.Reset();
            collectibles.Reset();
            floors.Reset();
            physics.Clear();
            booms.Reset();
            collisions.Reset(true);
        }

        /// <summary>
        /// Loads everything for options.CurrentLevel by its FilePrefix. The ghost is loaded with
        /// its final flag false in TimeTrial and true otherwise. Background and floors come next.
        /// Enemies and collectibles are loaded only outside TimeTrial.
        /// </summary>
        private void LoadLevel()
        {
            if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.TimeTrial)
            {
                // Time-trial ghost load, passing false as the last argument.
                GhostData.LoadGhost(options.Class.ToString(), options.CurrentLevel.FilePrefix, trackGhost.data, false);
            }
            else
            {
                GhostData.LoadGhost(options.Class.ToString(), options.CurrentLevel.FilePrefix, trackGhost.data, true);
            }

            backGround.LoadLevel(options.CurrentLevel.FilePrefix);

            floorsEditor.LoadLevel(options.CurrentLevel.FilePrefix, false);

            // Runs after the floor layout has been loaded and before enemies and collectibles, so
            // only what exists at this point is included when statics are locked.
            collisions.LockStatics();

            // Player physics is reset after the level geometry exists.
            players.ResetPhysics();
            if (options.GameType != GameType.TimeTrial)
            {
                enemyEditor.LoadLevel(options.CurrentLevel.FilePrefix);
                collectibleEditor.LoadLevel(options.CurrentLevel.FilePrefix);
            }

            // Breeding keeps its state. Any other state becomes PreRace, which starts the
            // countdown handled in Update.
            if (options.State != GameState.Breeding)
            {
                options.State = GameState.PreRace;
            }

            // Forces a garbage collection once the level data has been loaded.
            GC.Collect();
        }

        /// <summary>
        /// Zeroes both level timers and resets scores, players and the results table; the PreRace
        /// countdown in Update measures from this point.
        /// </summary>
        public void StartLevel()
        {
            this.levelTickCount = 0.0f;
            this.levelFinishTickCount = 0.0f;
            this.scores.StartRace();
            this.players.Start();
            this.resultsTable.Reset();
        }

        /// <summary>
        /// Splits the device viewport among the human party players and picks the matching
        /// projection. It handles one to four humans; any other count leaves the new arrays at
        /// their default values. The device viewport is changed temporarily while the split
        /// viewports are built and is restored at the end of each case.
        /// </summary>
        public void SetViewports()
        {
            // The three per-player arrays are reallocated on every call to match the human count,
            // so they must be rebuilt whenever the party changes.
            viewPorts = new Viewport[players.InPartyHumanPlayers.Length];
            viewProjs = new Matrix[players.InPartyHumanPlayers.Length];
            views = new Matrix[players.InPartyHumanPlayers.Length];

            if (players.InPartyHumanPlayers.Length == 2)
            {
                activeProj = wideScreen;
            }
            else
            {
                activeProj = proj;
            }

            switch (players.InPartyHumanPlayers.Length)
            {
                case 1:
                    // A single player uses the whole device viewport and its title-safe area.
                    viewPorts[0] = device.Viewport;
                    safeRects[0] = device.Viewport.TitleSafeArea;
                    rects[0] = ViewportToRect(viewPorts[0]);
                    break;
                case 2:
                    Viewport original = device.Viewport;
                    Viewport adjusted = device.Viewport;

                    // Two players stack vertically; for example, 1280 by 720 gives two 1280 by 360
                    // viewports at y 0 and y 360.
                    adjusted.Height = adjusted.Height / 2;
                    device.Viewport = adjusted;

                    viewPorts[0] = adjusted;
                    // The safe rectangle starts at (safeX, safeY) and has size (Width - safeX,
                    // Height - safeY); for example, (40, 30, 1240, 330) for a 1280 by 360 half.
                    safeRects[0] = new Rectangle(safeX, safeY, adjusted.Width - safeX, adjusted.Height - safeY);
                    rects[0] = ViewportToRect(viewPorts[0]);

                    // Moves the copy down by one half-height to make the bottom viewport.
                    adjusted.Y = adjusted.Height;
                    device.Viewport = adjusted;

                    viewPorts[1] = adjusted;
                    safeRects[1] = new Rectangle(safeX, adjusted.Height, adjusted.Width - safeX, adjusted.Height - safeY);
                    rects[1] = ViewportToRect(viewPorts[1]);

                    // Restores the full-screen viewport so later drawing starts from the original.
                    device.Viewport = original;

                    break;

                case 3:
                    Viewport original2 = device.Viewport;
                    Viewport adjusted2 = device.Viewport;

                    // Three players use quarters: top left, top right and bottom left. The
                    // bottom-right quarter gets no viewport.
                    adjusted2.Height = adjusted2.Height / 2;
                    adjusted2.Width = adjusted2.Width / 2;

                    device.Viewport = adjusted2;
                    viewPorts[0] = adjusted2;
                    safeRects[0] = new Rectangle(safeX, safeY, adjusted2.Width - safeX, adjusted2.Height - safeY);
                    rects[0] = ViewportToRect(viewPorts[0]);

                    // Shifts right by one quarter-width for the second player.
                    adjusted2.X = adjusted2.Width;
                    device.Viewport = adjusted2;
                    viewPorts[1] = adjusted2;
                    safeRects[1] = new Rectangle(adjusted2.Width, safeY, adjusted2.Width - safeX, adjusted2.Height - safeY);
                    rects[1] = ViewportToRect(viewPorts[1]);

                    // Back to x 0 and down one quarter-height for the third player.
                    adjusted2.X = 0;
                    adjusted2.Y = adjusted2.Height;
                    device.Viewport = adjusted2;
                    viewPorts[2] = adjusted2;
                    safeRects[2] = new Rectangle(safeX, adjusted2.Height, adjusted2.Width - safeX, adjusted2.Height - safeY);
                    rects[2] = ViewportToRect(viewPorts[2]);

                    device.Viewport = original2;
                    break;

                case 4:
                    Viewport original1 = device.Viewport;
                    Viewport adjusted1 = device.Viewport;

                    // Four players use the four quarters; for example, 1280 by 720 gives 640 by
                    // 360 viewports at (0,0), (640,0), (0,360) and (640,360).
                    adjusted1.Height = adjusted1.Height / 2;
                    adjusted1.Width = adjusted1.Width / 2;

                    device.Viewport = adjusted1;
                    viewPorts[0] = adjusted1;
                    safeRects[0] = new Rectangle(safeX, safeY, adjusted1.Width - safeX, adjusted1.Height - safeY);
                    rects[0] = ViewportToRect(viewPorts[0]);

                    adjusted1.X = adjusted1.Width;
                    device.Viewport = adjusted1;
                    viewPorts[1] = adjusted1;
                    safeRects[1] = new Rectangle(adjusted1.Width, safeY, adjusted1.Width - safeX, adjusted1.Height - safeY);
                    rects[1] = ViewportToRect(viewPorts[1]);

                    adjusted1.X = 0;
                    adjusted1.Y = adjusted1.Height;
                    device.Viewport = adjusted1;
                    viewPorts[2] = adjusted1;
                    safeRects[2] = new Rectangle(safeX, adjusted1.Height, adjusted1.Width - safeX, adjusted1.Height - safeY);
                    rects[2] = ViewportToRect(viewPorts[2]);

                    // The fourth player takes the bottom-right quarter.
                    adjusted1.X = adjusted1.Width;
                    adjusted1.Y = adjusted1.Height;
                    device.Viewport = adjusted1;
                    viewPorts[3] = adjusted1;
                    safeRects[3] = new Rectangle(adjusted1.Width, adjusted1.Height, adjusted1.Width - safeX, adjusted1.Height - safeY);
                    rects[3] = ViewportToRect(viewPorts[3]);

                    device.Viewport = original1;
                    break;
            }


            // Points each human's party HUD at the safe rectangle with the same index as that
            // player's viewport.
            int i = 0;
            foreach (PlayerObject p in players.InPartyHumanPlayers)
            {
                this.PartyHUD.SetTarget(safeRects[i],  p);
                i++;
            }
        }

        /// <summary>
        /// Copies the viewport's position and size into a Rectangle.
        /// </summary>
        private Rectangle ViewportToRect(Viewport viewport)
        {
            return new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height);
        }

        /// <summary>
        /// Reports whether the level should end; the caller must pass each frame's delta, since the
        /// three-second delay builds up only through these calls. Every branch that meets its
        /// finish condition adds deltaTime to levelFinishTickCount and returns true only once that
        /// exceeds 3. Game types not handled below return false.
        /// </summary>
        public bool LevelFinished(float deltaTime)
        {
            int playersFinishedCount = 0;

            KeyboardState keyboardState = Keyboard.GetState();

            // Outside edit mode and outside TimeTrial, holding F12 ends the level at once, without
            // the delay.
            if (!InEditMode && this.options.GameType != GameType.TimeTrial && keyboardState.IsKeyDown(Keys.F12))
            {
                return true;
            }

            switch (this.options.GameType)
            {
                case GameType.Race:
                case GameType.Drag:
                    // Race and Drag count human party players who have finished or are no longer
                    // active.
                    for (int i = 0; i < players.InPartyHumanPlayers.Length; i++)
                    {
                        var p = players.InPartyHumanPlayers[i];
                        if (p.state == GameState.Finished || !p.active)
                        {
                            playersFinishedCount++;
                        }
                    }
                        // With one human, the level waits only for that player. If they have not
                        // finished, control falls through to the final return false.
                        if (players.InPartyHumanPlayers.Length == 1)
                        {
                            //always wait for human
                            if (playersFinishedCount == 1)
                            {

                                levelFinishTickCount += deltaTime;
                                return (levelFinishTickCount > 3.0f);
                            }
                        }
                        else
                        {
                            // With several humans, the delay starts only when every one of them
                            // has finished or dropped out.
                            if (playersFinishedCount >= players.InPartyHumanPlayers.Length)
                            {

                                levelFinishTickCount += deltaTime;
                                return (levelFinishTickCount > 3.0f);
                            }
                            else
                            {
                                return false;
                            }
                        }
                    break;
                case GameType.Battle:
                    // Battle counts in-game players who have finished or been podded.
                    for (int i = 0; i < players.InGamePlayers.Length; i++)
                    {
                        var p = players.InGamePlayers[i];
                        if (p.state == GameState.Finished || p.IsPodded)
                        {
                            playersFinishedCount++;
                        }
                    }
                    // The round ends when at most one player is left; for example, with 4 in game
                    // and 3 out, the one remaining gets FinishBattle. If none is left, no one is
                    // finished and only the delay runs.
                    if (playersFinishedCount >= players.InGameCount - 1)
                    {
                        //the one that is left is winner
                        PlayerObject p = players.InGamePlayers.Where(x => x.state != GameState.Finished && !x.IsPodded).FirstOrDefault();
                        if (p != null)
                        {
                            p.FinishBattle();
                        }
                        levelFinishTickCount += deltaTime;
                        return (levelFinishTickCount > 3.0f);
                        
                    }
                    else
                    {
                        return false;
                    }
                case GameType.Infection:
                    // Infection counts infected in-game players.
                    for (int i = 0; i < players.InGamePlayers.Length; i++)
                    {
                        var p = players.InGamePlayers[i];
                        if (p.IsInfected)
                        {
                            playersFinishedCount++;
                        }
                    }
                    // Once every in-game player is infected, any player not finished and not
                    // podded is finished and the delay begins.
                    if (playersFinishedCount == players.InGameCount)
                    {
                        //the one that is left is winner
                        PlayerObject p = players.InGamePlayers.Where(x => x.state != GameState.Finished && !x.IsPodded).FirstOrDefault();
                        if (p != null)
                        {
                            p.FinishBattle();
                        }
                        levelFinishTickCount += deltaTime;
                        return (levelFinishTickCount > 3.0f);

                    }
                    else
                    {
                        // Otherwise Infection ends when the game timer drops below one second,
                        // with no delay.
                        return (options.GameTime < 1.0f);
                    }
            }
        
            return false;
        }

        /// <summary>
        /// True only when every player is dead and the finish delay has already passed 3 seconds,
        /// so it depends on LevelFinished having built up that delay.
        /// </summary>
        public bool LevelFailed()
        {
            if (players.AllDead() && levelFinishTickCount > 3.0f)
            {
              
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Per-frame update. In free look, only human cameras and the grid move, so game time,
        /// timers, collections and physics stay frozen. Otherwise it advances the timers, runs the
        /// PreRace countdown, updates the shared systems, and then either ticks the game and steps
        /// physics or ticks the editor.
        /// </summary>
        public void Update(float deltaTime)
        {
            
            if (IsFreeLook)
            {
                // Each human player's free-look camera moves independently.
                foreach(PlayerObject p in players.InPartyHumanPlayers)
                {
                    p.UpdateFreeLookCamera(deltaTime);
                }

                this.Grid.Update(deltaTime, this);
            }
            else
            {
                this.options.UpdateGameTime(deltaTime);

                this.elapsedTime += deltaTime;
                

                this.lastDeltaTime = deltaTime;

                // Keeps the remainder past one second; for example, 1.02 becomes 0.02 instead of
                // 0.
                if (this.elapsedTime > 1.0f)
                {
                    this.elapsedTime = this.elapsedTime - 1.0f;

                    this.debugValue = this.frameCount;

                    this.frameCount = 0;

                }

                this.tickCount += deltaTime;

                scores.Update(deltaTime);

                // The state is read through the static colMan reference.
                switch (GameStateManagement.ScreenManager.colMan.options.State)
                {
                    case GameState.PreRace:
                        // Engines start on the first frame after StartLevel, once levelTickCount
                        // is above 0; EnginesStarted stops a repeat call.
                        if ((levelTickCount > 0.0f)&&(!this.players.EnginesStarted))
                        {
                            this.players.StartEngines();
                        }

                        // Truncates the countdown. The switch happens while levelTickCount is from
                        // 4.0 up to below 5.0, and because the state becomes Race it happens only
                        // once.
                        int i = (int)this.levelTickCount;

                        if (i == 4)
                        {
                            GameStateManagement.ScreenManager.colMan.options.State = GameState.Race;
                            GameStateManagement.ScreenManager.colMan.audioManager.StartTrackMusic();
                        }
                        break;
                    case GameState.Race:
                        break;
                    case GameState.Paused:
                        break;
                    case GameState.PostRace:
                        break;
                    case GameState.Complete:
                        break;

                    default:
                        break;
                }

                // Full period every second of tickCount; for example, tickCount 0.5 gives about 0.
                this.aniVector = (float)Math.Sin(tickCount * Math.PI * 2);

                // Copied before Grid.Update runs, so the rest of this frame uses the value Grid
                // held at the start of the frame.
                this.InEditMode = this.Grid.inEditMode;

                this.Grid.Update(deltaTime, this);

                // Shadows are cleared each frame before the collections update.
                shadows.Reset();

                backGround.Update(deltaTime);

                this.controls.Update(deltaTime);

                booms.Update(deltaTime);

                sun.Update(deltaTime);

                if (!InEditMode)
                {
                    // Game objects update first, then rails are shot, then physics steps with the
                    // same delta; physics never steps in edit mode.
                    TickGame(deltaTime);

                    players.ShootRails();

                    physics.Step(deltaTime);
                }
                else
                {
                    TickEdit(deltaTime);
                }
            }
        }

        /// <summary>
        /// Editor tick: clears the grid's tick count and transition flag, handles the level-change
        /// and view keys, passes the cursor to each editor, and keeps floors updating so edits
        /// show.
        /// </summary>
        private void TickEdit(float deltaTime)
        {
            Grid.tickCount = 0;
            this.Grid.transition = false;
            ProcessKeys();
            enemyEditor.HandleInput(sSpaceX, sSpaceY);
            collectibleEditor.HandleInput(sSpaceX, sSpaceY);
            floorsEditor.HandleInput(sSpaceX, sSpaceY);
            floors.Update(deltaTime);
        }

        /// <summary>
        /// Game tick. The per-frame lists for billboards, items and decorations are cleared before
        /// players update, so they can be refilled this frame. The level timer pauses while the
        /// shop is open.
        /// </summary>
        private void TickGame(float deltaTime)
        {
            if (!InEditMode)
            {
                billBoards.Reset();
            }
            playerItems.Reset();
            playerDecoration.Reset();
            transDecoration.Reset();

            collectibles.ResetCoinsTrails();

            players.Update(deltaTime);

            wheels.Update(deltaTime);

         
            // While the shop is active, it updates in place of the level timer advancing.
            if (!Shop.IsActive)
            {
                levelTickCount += deltaTime;
            }
            else
            {
                Shop.Update(deltaTime);
            }

            // In the Breeding state, particles, enemies, bullets, collectibles, the ghost and
            // floors are not updated, and only keys are processed.
            if (options.State != GameState.Breeding)
            {
                particles.Update(deltaTime);
                enemies.Update(deltaTime);
                bullets.Update(deltaTime);
                collectibles.Update(deltaTime);

                // The ghost racer advances only in TimeTrial.
                if (options.GameType == GameType.TimeTrial)
                {
                    trackGhost.Update(deltaTime);
                }

                if (!InEditMode)
                {
                    floors.Update(deltaTime);
                }
            }
            else
            {
                // TickGame runs only when not in edit mode, so key latches update here, but a
                // PageUp or PageDown level change does not happen.
                ProcessKeys();
            }

        }

        /// <summary>
        /// Reads the keyboard and acts once per press using the three latch fields; each latch
        /// clears when its key is released.
        /// </summary>
        private void ProcessKeys()
        {
            KeyboardState keyboardState = Keyboard.GetState();

            if (keyboardState.IsKeyDown(Keys.PageUp))
            {
                if (!upLevelBut)
                {
                    upLevelBut = true;
                    // Level stepping works only in edit mode: clear, select the next level, load,
                    // start, and pause every in-game player's sounds.
                    if (InEditMode)
                    {
                        ClearLevel();
                        LevelUp();
                        LoadLevel();
                        StartLevel();
                        foreach (PlayerObject p in players.InGamePlayers)
                        {
                            p.PauseSounds();
                        }
                    }
                }
            }

            if (keyboardState.IsKeyUp(Keys.PageUp))
            {
                upLevelBut = false;
            }

            if (keyboardState.IsKeyDown(Keys.PageDown))
            {
                if (!downLevelBut)
                {
                    downLevelBut = true;
                    // Mirror of PageUp, selecting the previous level.
                    if (InEditMode)
                    {
                        ClearLevel();
                        LevelDown();
                        LoadLevel();
                        StartLevel();
                        foreach (PlayerObject p in players.InGamePlayers)
                        {
                            p.PauseSounds();
                        }
                    }                   
                }
            }

            if (keyboardState.IsKeyUp(Keys.PageDown))
            {
                downLevelBut = false;
            }

            if (keyboardState.IsKeyDown(Keys.C))
            {
                if (!viewBut)
                {
                    viewBut = true;
                    // Toggles topView on each new press of C.
                    topView = !topView;
                }
            }
            else if (keyboardState.IsKeyUp(Keys.C))
            {
                viewBut = false;
            }
        }

        private void LevelUp()
        {
            options.SelectNextLevel();
        }

        

        private void LevelDown()
        {
            options.SelectPrevLevel();
        }

        int scrollWheelMax = 0;
        int activeGaldalor = 0;
        /// <summary>
        /// Starts true and is flipped by the C key in ProcessKeys.
        /// </summary>
        bool topView = true;

        /// <summary>
        /// In game mode, view and proj are not used. Each human camera is taken from its player and
        /// multiplied by activeProj, so SetViewports must have sized views and viewProjs first. AI
        /// visibility is rebuilt from scratch every frame. In edit mode, the passed view and
        /// projection go to DrawEdit.
        /// </summary>
        public void Draw(Matrix view, Matrix proj)
        {
            Viewport originalViewport = device.Viewport;

            Matrix viewProj = view * proj;
            if (!InEditMode)
            {
                foreach (PlayerObject o in players.InGamePlayers)
                {
                    // Hides every AI player and its wheels and race-line target, so the loop below
                    // can OR visibility back in from each human camera.
                    if (!o.controlType.IsHuman)
                    {
                        o.IsVisible = false;
                        o.wheels.IsVisible = false;
                        o.IsRaceLineTargetVisible = false;
                    }
                }
                int i = 0;
                //work out the visible items first, the split the screen and draw the game again
                foreach (PlayerObject po in players.InPartyHumanPlayers)
                {
                    views[i] = po.GetCamera();
                    viewProjs[i] = views[i] * activeProj;
                    boundingFrustum.Matrix = viewProjs[i];

                    foreach (PlayerObject o in players.InGamePlayers)
                    {
                        if (!o.controlType.IsHuman)
                        {
                            if (!o.IsVisible)
                            {
                                // An AI player counts as visible if its bounding sphere is at all
                                // inside any human camera's frustum.
                                bool inFrustum = boundingFrustum.Contains(new BoundingSphere(o.position, o.size)) != ContainmentType.Disjoint;
                                o.IsVisible |= inFrustum;
                                // Wheels are shown for all non-podded AI players when there is one
                                // human, and only for visible ones otherwise.
                                o.wheels.IsVisible |= ((players.InPartyHumanPlayers.Length == 1) || o.IsVisible) && (!o.IsPodded);
                            }
                            // The race-line test runs only when the ghost's lap data has an entry
                            // at this AI player's AIIndex.
                            if ((GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData.Count > 0) && GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData.Count > o.AIIndex)
                            { 
                                o.IsRaceLineTargetVisible |= boundingFrustum.Contains(new BoundingSphere(GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData[o.AIIndex].GetRaceLinePosition(o.raceLineOffsetDelta), o.size)) != ContainmentType.Disjoint;
                            }
                        }
                    }

                    i++;
                }


                if (GameStateManagement.ScreenManager.colMan.options.GameType != GameType.Drag)
                {
                    foreach (PlayerObject p in players.InGamePlayers)
                    {
                        // Outside Drag, an AI player that is racing, has been off track for more
                        // than a second, and is not visible with its race-line target also out of
                        // view is snapped to the best line. Because of these checks, the snap
                        // never happens inside any human camera's view.
                        if (!p.IsVisible && !p.controlType.IsHuman && p.state == GameState.Race && !p.onTrack && p.offTrackTime > 1.0f && !p.IsRaceLineTargetVisible)
                        {
                            p.SnapToBestLine();
                        }
                    }
                }
                DrawGame();
                // Restores the viewport that was current when Draw began.
                device.Viewport = originalViewport;

            }
            else
            {
                DrawEdit(viewProj);
            }
        }

        /// <summary>
        /// Draws each human's scores into that player's safe rectangle and viewport rectangle by
        /// matching index, then the map during PreRace and Race, the Infection timer and the shop,
        /// all in one sprite batch. transition sets HUDColour's alpha.
        /// </summary>
        public void DrawHUD(float transition)
        {
            spriteBatch.Begin();
            HUDColour = Color.White.NewWithAlpha(transition);
            switch (this.players.InPartyHumanPlayers.Length)
            {
                case 1:
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[0].pNumber, spriteBatch, safeRects[0], rects[0], HUDColour);                    
                break;
                case 2:
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[0].pNumber, spriteBatch, safeRects[0], rects[0], HUDColour);
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[1].pNumber, spriteBatch, safeRects[1], rects[1], HUDColour);
                    break;
                case 3:
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[0].pNumber, spriteBatch, safeRects[0], rects[0], HUDColour);
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[1].pNumber, spriteBatch, safeRects[1], rects[1], HUDColour);
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[2].pNumber, spriteBatch, safeRects[2], rects[2], HUDColour);
                    break;
                case 4:
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[0].pNumber, spriteBatch, safeRects[0], rects[0], HUDColour);
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[1].pNumber, spriteBatch, safeRects[1], rects[1], HUDColour);
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[2].pNumber, spriteBatch, safeRects[2], rects[2], HUDColour);
                    this.scores.DrawScores(this.players.InPartyHumanPlayers[3].pNumber, spriteBatch, safeRects[3], rects[3], HUDColour);
                    break;
            }

            // The map is shown only during PreRace and Race.
            if ((options.State == GameState.PreRace) || (options.State == GameState.Race))
            {
                backGround.DrawMap(spriteBatch, HUDColour);
            }

            if (options.GameType == GameType.Infection)
            {
                //draw timer
                spriteBatch.DrawStringCentreAligned(GameStateManagement.ScreenManager.font, options.GameTimeString, new Vector2(device.Viewport.TitleSafeArea.Center.X, device.Viewport.TitleSafeArea.Top), 1, HUDColour, Color.Black.NewWithAlpha(transition));
            }
            this.Shop.Draw(spriteBatch);
 
            spriteBatch.End();
        }

        /// <summary>
        /// Editor rendering. The background, floors and edit billboards are drawn alpha-blended
        /// with depth off. Opaque blending and default depth are then restored before the editors'
        /// markers are drawn, and the current level's file prefix is written at (20, 20).
        /// </summary>
        private void DrawEdit(Matrix viewProj)
        {
            backGround.Draw(viewProj);
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.None;
            floors.Draw(viewProj);
            // The edit billboards receive the projection field alone, not the combined
            // view-projection.
            billBoards.DrawEdit(proj);
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;

            enemyEditor.Draw(viewProj);
            collectibleEditor.Draw(viewProj);
            floorsEditor.Draw(viewProj);

            spriteBatch.Begin();
            spriteBatch.DrawString(GameStateManagement.ScreenManager.Font, options.CurrentLevel.FilePrefix, new Vector2(20, 20), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the game collections in a fixed order, ending with billboards. Clockwise culling
        /// is set just before the billboards and is not reset here.
        /// </summary>
        private void DrawGame()
        {
            backGround.Draw();
            players.Draw();
            collectibles.Draw();
            bullets.Draw();
            enemies.Draw();
            floors.Draw();
            particles.Draw();
            booms.Draw();
            playerDecoration.Draw();
            playerItems.Draw();
            transDecoration.Draw();
            device.RasterizerState = RasterizerState.CullClockwise;
            billBoards.Draw(activeProj);
        }

        /// <summary>
        /// Frame counter value captured at each one-second rollover in Update; -1 until the first
        /// rollover.
        /// </summary>
        public float debugValue = -1;

        /// <summary>
        /// Clamps a round object to the 0..WorldWidth, 0..WorldHeight area and reverses its velocity scaled by
        /// decel, e.g. x = -3, size 2 becomes 2 and accX 10 with decel 0.5 becomes -5; returns true
        /// if any side was hit.
        /// </summary>
        public bool WorldBoundary(ref float x, ref float y, ref float accX, ref float accY, float size, float decel)
        {
            float ac = 100.0f;
            bool reset = false;
            //check boundaries and deal with them.
            if (x - size < 0)
            {
                x = 0 + size;
                accX = accX * -decel;
                reset = true;
            }
            else if (x + size > WorldWidth)
            {
                x = WorldWidth - size;
                accX = accX * -decel;
                reset = true;
            }

            // The 0.01 margin means an object resting exactly on the floor also counts as a hit;
            // for example, y = 2 with size 2 gives 2 - 2 - 0.01 < 0, so y stays 2, accY flips and
            // true is returned.
            if (y - size - 0.01f < 0)
            {
                y = 0 + size;
                accY = accY * -decel;
                reset = true;
            }
            else if (y + size > WorldHeight)
            {
                y = WorldHeight - size;
                accY = accY * -decel;
                reset = true;
            }

            return reset;
        }

        /// <summary>
        /// Rectangular variant with a 100-unit allowance: it triggers only past -100 or WorldWidth
        /// + 100 (300), but then snaps the object to the inner edge of the 0 to 200 area. For
        /// example, x = -120 with sizeX 5 gives -125 &lt; -100, so x becomes 5 and accX is scaled
        /// by -decel. At x = -50, nothing changes.
        /// </summary>
        public bool WorldBoundary(ref float x, ref float y, ref float accX, ref float accY, float sizeX, float sizeY, float decel)
        {
            float ac = 100.0f;
            bool reset = false;
            //check boundaries and deal with them.
            if (x - sizeX < 0 - ac)
            {
                x = 0 + sizeX;
                accX = accX * -decel;
                reset = true;
            }
            else if (x + sizeX > WorldWidth + ac)
            {
                x = WorldWidth - sizeX;
                accX = accX * -decel;
                reset = true;
            }

            if (y - sizeY - 0.01f < 0 - ac)
            {
                y = 0 + sizeY;
                accY = accY * -decel;
                reset = true;
            }
            else if (y + sizeY > WorldHeight + ac)
            {
                y = WorldHeight - sizeY;
                accY = accY * -decel;
                reset = true;
            }

            return reset;
        }

        /// <summary>
        /// Open bounds of -100 to 300 on both axes; for example, (250, -50) is inside, while (300,
        /// 0) is not, because the comparisons are strict.
        /// </summary>
        public bool WithinWorldBoundary(float x, float y)
        {
            //check boundaries and deal with them.
            float ac = 100.0f;
            return ((x > 0 - ac) && (x < WorldWidth + ac) && (y > 0 - ac) && (y < WorldHeight + ac));
        }

        public void SetDevice(GraphicsDevice device)
        {

            
        }

        /// <summary>
        /// Ends the race for every in-game player, moves to PostRace, empties the level and stops
        /// audio. Clearing EnginesStarted lets the next PreRace start engines again, and
        /// FirstHumanIn is cleared as well.
        /// </summary>
        public void FinishLevel()
        {
            foreach (PlayerObject p in players.InGamePlayers)
            {
                p.EndRace();
            }
            GameStateManagement.ScreenManager.colMan.options.State = GameState.PostRace;

            ClearLevel();
            this.players.EnginesStarted = false;
            this.players.FirstHumanIn = false;
            GameStateManagement.ScreenManager.colMan.audioManager.Stop();
        }

        /// <summary>
        /// Ends the race for every in-game player and then ends the game in options; ResetLevel
        /// calls this before clearing and reloading.
        /// </summary>
        internal void EndGame()
        {
            foreach (PlayerObject p in players.InGamePlayers)
            {
                p.EndRace();
            }
            options.EndGame();
        }

        /// <summary>
        /// Centres text horizontally in the rectangle and places row itemNumber on a grid of rows,
        /// each Height / maxItems tall and starting 50 pixels down. For example, a (0, 0, 1280,
        /// 720) rectangle with maxItems 6 gives rows 120 high, so item 2 is centred at y 290. A
        /// maxItems of 0 throws on the integer division.
        /// </summary>
        public void DrawFontListCenter(SpriteBatch spriteBatch, Rectangle viewPort, Color col, SpriteFont font, string text, int itemNumber, int maxItems)
        {
            int centre = viewPort.X + (viewPort.Width / 2);
            int top = viewPort.Y + 50;
            int height = viewPort.Height / maxItems;

            Vector2 size = font.MeasureString(text);

            Vector2 drawPos = new Vector2(centre - (size.X / 2.0f), top - (size.Y / 2.0f) + (height * itemNumber));

            // The shadow is black but keeps the text colour's alpha, so fading the text fades its
            // shadow too.
            Color shadowCol = Color.Black.NewWithAlpha(col.A);
            spriteBatch.DrawString(font, text, drawPos, col, shadowCol);
        }
    }
}
