/*
 * A racing car, driven by a human player or by AI, moves, fights and is drawn through this class.
 * Each frame, Update takes one of two paths. AI cars on the track follow the recorded ghost lap
 * through DoBestLineSnap. Other cars read input and pass it through movement and physics. Both
 * paths then share lap tracking, weapons, hints, damage, pod ejection and falling. Transform runs
 * from the base object and builds every world matrix, then queues the car's decorations, item
 * icons, coin trail, shadow and billboards. The state field gates most behaviour. The wheels,
 * head, engineSound and skidSound fields, and the physics body from ResetPhysics, must be set
 * before StartRace, Update or Transform run, because those methods use them directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Box2D;
using Box2D.Physics;
using GameStateManagement;
using System.Xml.Serialization;

namespace DrasaZo
{
    public class PlayerObject : ModelObject
    {
        /// <summary>
        /// AI pace cap table. The row is picked by (int)options.Class and the column by
        /// targetPosition, so there are 3 class rows and 9 position columns. DoBestLineSnap
        /// multiplies targetPerformanceDelta by the chosen entry. For example, row 0 and column 2
        /// give 0.80, and with a target of 0.9 the car eases toward 0.72 of ghost speed.
        /// </summary>
        public static float[,] MaxPerformanceDeltas = 
        {
            { 0.9f, 0.85f, 0.80f, 0.75f, 0.70f, 0.65f, 0.60f, 0.55f, 0.50f },
            { 0.95f, 0.90f, 0.90f, 0.85f, 0.82f, 0.80f, 0.75f, 0.70f, 0.65f },
            { 1.00f, 1.00f, 0.95f, 0.90f, 0.85f, 0.80f, 0.75f, 0.70f, 0.65f },
        };
        const float messageTimeout = 2f;
        /// <summary>
        /// Seconds a ControlHint stays set while racing before Update clears it. SetHint restarts
        /// the timer.
        /// </summary>
        const float hintTimeout = 1.5f;

        public AvatarRenderer Avatar; // Avatar renderer instance
        public RenderTarget2D AvatarSplash; // Avatar Splash screen

        /// <summary>
        /// World-space avatar bones, refilled each Transform by PooMath.BonesToWorldSpace. Entry 19
        /// is read to anchor the balloon, so the list must keep at least 20 entries.
        /// </summary>
        List<Matrix> bonesWorldSpace; // Avatar bone storage

        public float shootRate1;
        public float shootRate2;
        public int pNumber;  // index in player array for quick reference
        public float updateDistDiffSqrd;        
        public PlayerIndex inputIndex; // input to use from controller array
        /// <summary>
        /// Setting the colour also sets maskColour and targetMaskColour from it, so the tint used
        /// for every decoration changes in the same frame.
        /// </summary>
        public Color Colour { 
            get 
            { 
                return _colour; 
            }
            set
            { 
                _colour = value;
                maskColour = _colour.ToVector4();
                targetMaskColour = maskColour;
            }
        }
        public PlayerInput LastInput;

        public int currentWeapon;
        /// <summary>
        /// Spring-linked coin positions, one per coin in galdalorMeter. The meter is capped at 30,
        /// so Transform walks at most indices 0 to 29 of the 31 slots.
        /// </summary>
        public SpringPosition[] CoinTrail = new SpringPosition[0x1F];
        public int continues;
        public int score;
        Color _colour;
        System.Random rand;
        /// <summary>
        /// rotZ is in degrees. A rotZ of 0 gives (0,1,0) and a rotZ of 90 gives (-1,0,0), so the
        /// car faces +Y at zero and turns counter-clockwise.
        /// </summary>
        public override Vector3 Forward { get { return new Vector3(-(float)Math.Sin(MathHelper.ToRadians(rotZ)), (float)Math.Cos(MathHelper.ToRadians(rotZ)), 0f); } }
        private float pitchUpdate = 0f;
        /// <summary>
        /// Sound pitch is pushed to the engine and skid cues at most once every 0.1 seconds, not
        /// every frame.
        /// </summary>
        private float PitchResolution = 0.1f;
        public bool inGame = false; //To determine if his player is supposed to be playing a game
        public bool inParty = false; // Is she in this party for sure now???
        public bool inShop = false; // Is she in the the shop now? UI stuff going on...
        public float shopTransition = 0f; // Sweet morphing between regular stuff and the shop mode
        public bool IsPodded = false;
        public bool IsShootingRail = false;
        public int WarningLevel = 0;
        public bool IsFlashOn = false;
        public float FlashCount = 0;
        /// <summary>
        /// Active car stats. EjectPod replaces this with CarDetails.Pod and UndoPod reloads it from
        /// CarDetails.List[carIndex]. HitPoints and acc on this object decide damage limits and the
        /// eject slowdown.
        /// </summary>
        public CarDetails Car = CarDetails.Caddy.Clone();        
        public bool IsInvincible = false;
        public float invincibleCount = 0f;
        public bool DoDraw = true;
        public bool IsInfected = false;
        public Vector4 OriginalColour = Vector4.One;
        public float hiFreqRumble = 0f;
        public float lowFreqRumble = 0f;
        public Vector3 camPos;
        public Vector3 oldCamPos;
        public Vector3 oldTargetPos;
        Vector3 target;        
        public WheelObject wheels;
        public ModelObject head;
        public PlayerMovement movement;
        public int headIndex;
        public int colourIndex;
        public Matrix galdalorBaseMatrix;
        public Matrix galdalorHeadMatrix;
        public Matrix galdalorMatrix;
        public Matrix shadowMatrix;
        public Matrix BalloonBaseMatrix;
        public Matrix BalloonMatrix;
        public Matrix fPodWheel;
        public Matrix rPodWheel;
        public Matrix podBurnerMatrix;
        public ParticleEmitter engine;        
        public ParticleEmitter infectedEmitter;
        public float lapTime = 0f;
        public PlayerStats stats;
        public ControlType controlType = ControlType.Keys;
        public Cue engineSound;
        public Cue skidSound;
        public float EngineRevs;
        public float EngineGlow;
        public float SpeedDelta;
        /// <summary>
        /// Three item slots. A subType of 0 marks an empty slot, and used marks a slot fired this
        /// race. currentWeapon indexes into this array.
        /// </summary>
        public PlayerItem[] items = new PlayerItem[] { new PlayerItem(), new PlayerItem(), new PlayerItem() };
        public int currentItemCount = 3;
        public string message = "";
        float messageTimer = 0f;
        public ControlHint ControlHint = ControlHint.None;
        public ControlHint DisplayHint = ControlHint.None;
        float hintTimer = 0;
        float hintDelta = 0;
        public Booster Booster = new Booster();
        public int lapCount = 1;
        public int lapMarkerCount = 0;
        public int lapPosition = 0;
        public LapMarker nextLapMarker = null;
        public float lapMarkerDistance = 0;
        /// <summary>
        /// In a race this holds one entry per completed lap. In a time trial, index 0 is the best
        /// lap and index 1 is the latest lap, which BuildPrevLapTimeStrings labels B and P.
        /// </summary>
        public List<TimeSpan> LapTimes = new List<TimeSpan>();
        public List<string> LapTimeStrings = new List<string>();
        private float accelerateTimeout = 0f;
        public float slideTimeout = 0f;
        private float wrongWayTimeout = 0f;
        public int fighterNumber = 0;
        public PlayerInput oldP = new PlayerInput();
        public float camRotation = 0f;
        public float camLength = -4.5f;
        public float headShakeHighFreq = 0f;
        public float headShakeLowFreq = 0f;
        public int AIIndex = 0;
        public GameState state = GameState.PreRace;
        public float PitWaitCount = 0f;
        public float ShootWaitCount = 0f;
        bool timeTrialStarted = false;
        public GhostData GhostData = new GhostData();
        public GhostData LastLapGhostData = new GhostData();        
        private float stallCount = 0f;
        public bool onTrack = false;
        public int onTrackIndex = 0;
        public float onTrackTime = 0;
        public float offTrackTime = 0;
        public float ejectWarningCounter = 0;
        private float performanceTickCount = 0f;
        /// <summary>
        /// Multiplier on ghost playback speed for ghost-based AI. UpdateDelta eases it toward its
        /// target at 0.5 per second.
        /// </summary>
        public float performanceDelta = 1;
        public float targetPerformanceDelta = 1;
        public int targetPosition = 0;
        /// <summary>
        /// Passed to PlayerGhostPacket.GetRaceLinePosition to choose a lateral spot on the race
        /// line. UpdatePerformanceDeltaTargets picks 0, 0.5 or 1 as the target.
        /// </summary>
        public float raceLineOffsetDelta = 0.5f;
        public float targetRaceLineOffsetDelta = 0.5f;
        public AudioListener cameraListener = new AudioListener();
        public float freeLookRotZ = 0f;
        public float freeLookRotY = 0f;
        public float targetRotX = 0f;
        public float targetRotY = 0f;
        /// <summary>
        /// Collected coin count, clamped to 0..30 by AddGaldalor and Transform. HalveCoins drops
        /// half of it when the car is hit or ejects.
        /// </summary>
        public int galdalorMeter = 0;
        public int carIndex = 0;
        /// <summary>
        /// Cue names. StartRace rebuilds them from headIndex, so headIndex 3 gives "D3Taunt",
        /// "D3Yes" and "D3No".
        /// </summary>
        public string tauntSound = "D0Taunt", noSound = "D0No", yesSound = "D0Yes";
        public Vector3 oldFPodWheelPos = Vector3.Zero;
        public Vector3 oldRPodWheelPos = Vector3.Zero;

        public bool IsRaceLineTargetVisible = false;
        public PartyPointCollection PartyPoints = new PartyPointCollection();

        //Online Stuff
        public string Name = "Player";
        const string InfectMessage = "Infector,";
        /// <summary>
        /// Colour applied by DoInfect, a full green with full alpha.
        /// </summary>
        readonly Color _InfectedColour = new Color(new Vector4(0f, 1f, 0f, 1));

        /// <summary>
        /// Uses the chosen colour from the player collection unless it is still White. In that case
        /// a colour is derived from the player number times PlayerCollection.colourAngle, so each
        /// slot gets a distinct hue. Both emitters are created at the current position.
        /// </summary>
        public PlayerObject(Vector2 size, Matrix[] bones, int playerNumber)
            : base(size, 0,bones,false,false)
        {
            isMasked = false;
            stats = new PlayerStats();
            movement = new PlayerMovement();
            rand = new System.Random();
            pNumber = playerNumber;
            doRotation = true;
            DoSaturate = true;            
            sizeX = 1f;
            sizeY = 1f;
            tSize = 1f;
            headIndex = playerNumber;
            if (ScreenManager.colMan.players.galdalorColours[headIndex] != Color.White)
            {
                Colour = ScreenManager.colMan.players.galdalorColours[headIndex];
            }
            else
            {
                Colour = PooMath.MixedColourFromAngle(playerNumber * PlayerCollection.colourAngle);
            }
            
            podBurnerMatrix = Matrix.CreateTranslation(new Vector3(0f, -1f, 0.3f));
            height = 1f;            
            engine = ScreenManager.colMan.particles.NewBlackSmokeEmitter(position);
            infectedEmitter = ScreenManager.colMan.particles.NewInfectionEmitter(position);

            // Cache Bones world space for Avatar rendering
            bonesWorldSpace = new List<Matrix>(71);
            // Seeds 71 identity matrices so the bone list already has an entry at every index that
            // BonesToWorldSpace and the balloon lookup read.
            for (int i = 0; i < 71; i++)
                bonesWorldSpace.Add(Matrix.Identity);
        }

        /// <summary>
        /// Puts the car back into its starting race condition. It clears laps, hints, charges and
        /// velocities, reloads car details, places the camera and coin trail, and applies
        /// mode-specific setup for time trial, battle and infection. Physics must already exist,
        /// because body is written directly.
        /// </summary>
        public void StartRace()
        {
            tauntSound = "D" + headIndex + "Taunt";
            yesSound = "D" + headIndex + "Yes";
            noSound = "D" + headIndex + "No";            
            UndoPod();
            // With the counter already past 2 seconds, IsInvincible is false on the first Update,
            // so the car does not start the race flashing. Hit resets the counter to 0.
            invincibleCount = 10f;
            movement.carDet.Details = CarDetails.List[carIndex].Clone();
            movement.Throttle = 0;
            stallCount = 0f;
            // A random phase for tickCount, so camera shake on split screens does not move in
            // lockstep.
            tickCount = (float)rand.NextDouble();
            ControlHint = ControlHint.None;
            DisplayHint = ControlHint.None;
            hintTimer = 0f;
            hintDelta = 0f;
            oldPos = position;
            // AI cars start off the ghost line. SnapToBestLine is needed before the
            // ghost-following branch of Update runs.
            BreakBestLineSnap();
            onTrackIndex = 0;            
            PitWaitCount = 0f;            
            LapTimes.Clear();
            LapTimeStrings.Clear();
            lapTime = 0f;
            // 7 acts as an unplaced marker. CalBattleResult only assigns a result while
            // lapPosition is still 7, DestroyCar uses 8, and position billboards are drawn only
            // below 8.
            lapPosition = 7;
            timeTrialStarted = false;

            movement.dirtFriction = 1f;
            movement.dirtOnTyres = 0f;
            EngineRevs = 0;
            currentWeapon = 0;
            if (ScreenManager.colMan.options.State != GameState.Breeding)
            {
                state = GameState.PreRace;
                // The car starts at marker 0, so the next expected marker is index 1. With one
                // marker or none, nextLapMarker keeps its previous value.
                if (ScreenManager.colMan.floors.lapMarkers.Count>1)
                {
                    nextLapMarker = ScreenManager.colMan.floors.lapMarkers[1];
                }
            }
            
            stats.ClearRaceStats();
            body.angularVelocity = 0;
            body.velocity = Vector2.Zero;
            movement.boostCharge = 0;
            movement.slideCharge = 0f;
            active = true;
            life = maxLife;
            velZ = 0;
            IsFalling = false;
            lapCount = 1;
            // Starts the AI ghost index 10 packets before the end of the recorded lap, because the
            // grid sits just behind the start line. For example, 250 packets give an AIIndex of
            // 240, and 8 packets give 0.
            if (ScreenManager.colMan.trackGhost.data.LapData.Count > 10)
            {
                AIIndex = ScreenManager.colMan.trackGhost.data.LapData.Count - 10;
            }
            else
            {
                AIIndex = 0;
            }
            
            // Places the camera far away at (100,100,100) so the pre-race follow rate of 2 sweeps
            // it in toward the car.
            camPos= new Vector3(100f, 100f, 100f);
            oldCamPos = camPos;
            
            oldTargetPos = new Vector3(100f, 101f, 0f);
            cameraListener.Forward = Forward;
            cameraListener.Position = camPos;
            cameraListener.Up = Up;
            cameraListener.Velocity = Velocity;
            infectedEmitter.ParticlesPerSecond = 0f;
            rotZ=0;
            rotY=0;
            rotX=0;
            // Each race gets fresh springs, all starting at the car, so old coins do not trail in
            // from the last track.
            for (int i = 0; i < CoinTrail.Length; i++)
            {
                CoinTrail[i] = new SpringPosition();
                CoinTrail[i].Pos = this.Position;
            }
            // Builds the matrix now so the wheels sit on the car before the first Update.
            worldMatrix = Transform();
            wheels.UpdateParentMatrix(worldMatrix);
            wheels.IsVisible = true;
            head.IsVisible = true;
            Vector4 v = Vector4.One;
            v.W = maskColour.W;
            wheels.maskColour = v;
            // Time trial seeds LapTimes with the stored ghost's best lap and a zero current lap,
            // so the HUD shows a best time at once. An empty ghost leaves both lists empty.
            if (ScreenManager.colMan.options.GameType == GameType.TimeTrial)
            {
                LapTimes.Clear();
                GhostData data = ScreenManager.colMan.trackGhost.data;
                if (data.LapData.Count > 0)
                {
                    LapTimes.Add(data.LapTime);
                    LapTimes.Add(TimeSpan.Zero);
                }
                BuildPrevLapTimeStrings();
            }
            else if (ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                wheels.trailColour = new Color(maskColour);
            }
            // In infection mode the infected car is told to chase and starts emitting infection
            // particles, while the others are told to run.
            if (ScreenManager.colMan.options.GameType == GameType.Infection)
            {
                if (IsInfected)
                {
                    SetHint(ControlHint.Chase);
                    infectedEmitter.ParticlesPerSecond = 50f;
                }
                else
                {
                    SetHint(ControlHint.Run);
                }
            }
        }

        /// <summary>
        /// Starts engine audio, except during breeding. The skid cue is started and paused at once
        /// so that an instance exists and is later only paused or resumed instead of restarted. The
        /// pitch variable is set on both cues every tenth of a second.
        /// </summary>
        public void StartEngines()
        {
            if (ScreenManager.colMan.options.State != GameState.Breeding)
            {
                if (!engineSound.IsPlaying)
                {
                    engineSound.Play();
                }
                if (engineSound.IsPaused)
                {
                    engineSound.Resume();
                }
                if (!skidSound.IsPlaying)
                {
                    skidSound.Play();
                    skidSound.Pause();
                }
            }
        }

        /// <summary>
        /// Resets the base object, then reapplies player defaults. fullReset only decides whether
        /// the weapon selection returns to slot 0. The camera is pulled to one unit above the reset
        /// point so it does not swing in from its old place.
        /// </summary>
        public override void Reset(float x, float y, float z, bool fullReset,float rand)
        {
            base.Reset(x, y, z, fullReset,rand);
            maxLife = 3;
            this.active = true;
            score = 0;
            sizeX = 0.5f;
            sizeY = 0.5f;
            if (fullReset)
            {
                currentWeapon = 0;
            }
            oldCamPos = new Vector3(x, y, z + 1f);
            oldTargetPos = new Vector3(x, y, z);
            movement.slideCharge = 0f;
            wheels.IsVisible = true;
            head.IsVisible = true;
            // Heal runs last, because it reloads car details and hit points from carIndex after
            // the fields above are set.
            Heal();
        }

        /// <summary>
        /// life is assigned from maxLife before maxLife is reloaded from the car's HitPoints, so
        /// life takes the value maxLife held on entry.
        /// </summary>
        public void Heal()
        {
            IsVisible = true;
            life = maxLife;
            wheels.IsVisible = true;
            movement.carDet.Details = CarDetails.List[carIndex].Clone();
            maxLife = CarDetails.List[carIndex].HitPoints;
            ejectWarningCounter = 0f;
        }

        /// <summary>
        /// Counts filled slots and marks them all unused for a new race. For example, subTypes
        /// {2,0,5} give a currentItemCount of 2.
        /// </summary>
        public void ResetItems()
        {
            currentItemCount = 0;
            foreach (PlayerItem item in items)
            {
                if (item.subType > 0)
                {
                    currentItemCount++;
                }
                item.used = false;
            }
            currentWeapon = 0;
        }
        /// <summary>
        /// Empties every slot by setting subType to 0 and resets the selection and count.
        /// </summary>
        public void ClearItems()
        {
            foreach (PlayerItem item in items)
            {              
                item.subType = 0;
            }
            currentWeapon = 0;
            currentItemCount = 0;
        }
        /// <summary>
        /// Sums subtypes across the slots. Empty slots add 0, so the result is true once any slot
        /// holds a positive subType.
        /// </summary>
        public bool HasItems { get { return items.Sum( i => i.subType) > 0; } }
        /// <summary>
        /// Per-frame driver. It ticks timers and items, then takes the ghost-following AI path or
        /// the input-driven path, updates lap distance, and runs trail, sound, particle and rumble
        /// effects while the car is visible. Nothing runs until inGame is set.
        /// </summary>
        public override void Update(float deltaTime, float decel,int objNumber)
        {
            //Not even worth doing anything if not being updated. Sort of like a pause...
            if (!inGame)
            {
                return;
            }
            IsShootingRail = false;
            // Invincibility lasts 2 seconds after invincibleCount is zeroed by Hit. While it
            // lasts, DoDraw follows IsFlashOn, which flips every 0.05 seconds, so the car blinks
            // at about 10 Hz.
            invincibleCount += deltaTime;
            IsInvincible = invincibleCount < 2f;
            FlashCount += deltaTime;
            if (FlashCount > 0.05f)
            {
                FlashCount = 0f;
                IsFlashOn = !IsFlashOn;
            }
            DoDraw = active && (!IsInvincible || IsFlashOn);
            head.IsVisible = DoDraw;
            // Rumble and warning level are rebuilt from scratch every frame, by DoWheelEffects and
            // other callers, so stale values never persist.
            hiFreqRumble = 0;
            lowFreqRumble = 0;
            WarningLevel = 0;
            CarDetails carDet = CarDetails.List[carIndex];
            stats.totalTime += deltaTime;
            lapTime += deltaTime;
            PitWaitCount -= deltaTime;
            ShootWaitCount += deltaTime;
            // Starts as empty input. The AI path and the shop keep it empty, so later checks such
            // as p.tY and the shoot buttons see nothing pressed.
            PlayerInput p = new PlayerInput();
            foreach (PlayerItem item in items)
            {
                item.Update(deltaTime);
            }
            //Gets yucky here. 2 update paths - AI and Human
            //AI goes down the slightly easier path...
            updateDistDiffSqrd = Vector3.DistanceSquared(position, oldPos);
            stats.raceDistanceSquared += updateDistDiffSqrd;
            // The ghost-following branch applies only to AI cars that are snapped onto the line,
            // racing and drawable. An AI car knocked off the line by BreakBestLineSnap drops to
            // the input path below, with AI input coming from the controls manager.
            if (!controlType.IsHuman && onTrack && state >= GameState.Race && DoDraw)
            {
                DoBestLineSnap(deltaTime);
                base.Update(deltaTime, 0.2f,objNumber);
                if (LastLapGhostData.LapData.Count > 0)
                {
                    // The booster effect here only updates once a last-lap ghost has data.
                    Booster.Update(worldMatrix, EngineGlow, (movement.slideCharge / carDet.slideChargeMax) + movement.boostCharge, movement.IsBoosting, deltaTime, Car);
                }
            }
            else
            {
                
                // While in the shop, no input is read and LastInput keeps its previous value.
                if (!inShop)
                {
                    p = GetInput(deltaTime);
                    LastInput = p;
                }
                if (state >= GameState.Race)
                {
                    // Handles the first racing frame after the pre-race rev. More than 80 revs
                    // gives a bang and a jump-pad cue with no boost. Revs from 10 to 80 give a
                    // boost of revs/35, so 70 revs give 2.0. Zeroing EngineRevs means this runs
                    // only once.
                    if (EngineRevs > 0)
                    {
                        if (EngineRevs > 80)
                        {
                            ScreenManager.colMan.booms.New(2f, position.X, position.Y, position.Z);
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.JumpPad,this);
                        }
                        else if (EngineRevs > 10)
                        {
                            movement.boostCharge = EngineRevs / 35;
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ChargeBoost, this);
                        }
                        EngineRevs = 0;
                    }
                    // Applies while the car has covered under about 3.2 units in total (squared
                    // distance under 10). Each second without throttle builds the timeout, and
                    // after 3 seconds the Accelerate hint appears.
                    if (stats.raceDistanceSquared < 10.0)
                    {
                        accelerateTimeout += deltaTime;
                        slideTimeout = 0f;
                        if (p.tY > 0f)
                        {
                            accelerateTimeout = 0;
                        }
                        if (accelerateTimeout > 3)
                        {
                            SetHint(ControlHint.Accelerate);
                        }
                    }
                    if (p.tY > 0 && ControlHint == ControlHint.Accelerate)
                    {
                        SetHint(ControlHint.None);
                    }
                    // slideTimeout is zeroed here only during that early phase, so the Slide hint
                    // appears 30 seconds after the car has got moving.
                    slideTimeout += deltaTime;
                    if (slideTimeout > 30)
                    {
                        SetHint(ControlHint.Slide);
                    }
                    // Shots fire on the press edge only. Input is compared with oldP, so holding a
                    // button fires once. The forward button wins if both are pressed in the same
                    // frame.
                    if (p.shoot1 && !oldP.shoot1)
                    {
                        DoShoot(true);
                    }
                    else if (p.shoot2 && !oldP.shoot2)
                    {
                        DoShoot(false);
                    }
                    if (p.shoot5 && !oldP.shoot5)
                    {
                        DoShootDefence();
                    }
                    // Ejection acts while the button is held, but the !IsPodded guard lets it fire
                    // once. It also drops half the coins.
                    if (p.shoot4 && !IsPodded)
                    {
                        HalveCoins();
                        EjectPod();
                    }
                    // A podded car draws its own skid marks from the pod wheel matrices built in
                    // the previous Transform, and stores them as the start point for the next
                    // frame.
                    if (IsPodded)
                    {
                        Vector3 newFPodPos = fPodWheel.Translation;
                        Vector3 newRPodPos = rPodWheel.Translation;
                        ScreenManager.colMan.backGround.AddSkid(new Skid(newFPodPos, oldFPodWheelPos,wheels.trailColour , deltaTime));
                        ScreenManager.colMan.backGround.AddSkid(new Skid(newRPodPos, oldRPodWheelPos, wheels.trailColour, deltaTime));
                        oldFPodWheelPos = newFPodPos;
                        oldRPodWheelPos = newRPodPos;
                    }
                    else if (movement.carDet.hitCount == Car.HitPoints)
                    {
                        ejectWarningCounter -= deltaTime;
                        if (ejectWarningCounter < 0f)
                        {
                            ejectWarningCounter = 1f;
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.PlayerEjectWarning, this);
                        }
                        ControlHint = ControlHint.Eject;
                    }
                    
                    // Glow is the slide fraction plus half the boost, capped at 1. For example, a
                    // half-full slide charge with a boost of 1 gives 0.5 + 0.5 = 1.
                    float BoostGlow = movement.slideCharge / carDet.slideChargeMax;
                    EngineGlow = BoostGlow + (movement.boostCharge / 2f);
                    if (EngineGlow > 1f)
                    {
                        EngineGlow = 1f;
                    }
                }
                else
                {
                    // Before the race, throttle only revs the engine, except in time trial. Input
                    // is then discarded so the car stays on the grid, and the glow follows
                    // revs/100.
                    if (ScreenManager.colMan.options.GameType != GameType.TimeTrial)
                    {
                        RevEngine(deltaTime, p);
                    }
                    p = new PlayerInput();
                    EngineGlow = EngineRevs / 100f;
                    Booster.Update(worldMatrix, EngineGlow, EngineGlow * 3, movement.IsBoosting, deltaTime, Car);
                }
                // Movement turns the input into body forces before the base update integrates
                // position and rotation. Reversing these would apply input one frame late.
                movement.Update(this, p, deltaTime);
                base.Update(deltaTime, 0.2f,objNumber);

                // oldP only advances outside the shop, so press edges are measured against the
                // last frame where input was read.
                if (!inShop)
                {
                    DoWeaponSelect(p, oldP);
                    oldP = p;
                }
                UpdateCamera(deltaTime);

                // Each frame adds to the recording of the current time-trial lap.
                // IncrementLapCounter closes it at the line.
                if (ScreenManager.colMan.options.GameType == GameType.TimeTrial)
                {
                    GhostData.RecordLapData(deltaTime, this);
                }
            }
            // Squared distance to the next marker, read elsewhere for ordering cars.
            if (ScreenManager.colMan.floors.lapMarkerCount > 0 && nextLapMarker!=null)
            {
                lapMarkerDistance = Vector3.DistanceSquared(position, nextLapMarker.position);
            }

            if (this.IsVisible)
            {
                #region PLAYER TRAIL BITS

                if (state >= GameState.Race)
                {
                    // Speed normalised to 40 units per second and capped at 1. At a speed of 20,
                    // the engine pitch is 0.5 and the skid pitch is 1 - 0.5*0.5 = 0.75.
                    SpeedDelta = movement.vel / 40;
                    if (SpeedDelta > 1f)
                    {
                        SpeedDelta = 1f;
                    }

                    pitchUpdate += deltaTime;
                    if (pitchUpdate > PitchResolution)
                    {
                        engineSound.SetVariable("Pitch", SpeedDelta);
                        skidSound.SetVariable("Pitch", 1f - ((1f - SpeedDelta) * 0.5f));
                        pitchUpdate = 0f;
                    }
                    // Damage smoke grows by 50 particles per second for each hit taken.
                    engine.ParticlesPerSecond = movement.carDet.hitCount * 50;
                    
                    // Emitters sit half a unit along Forward (-sin, cos) and half a unit above the
                    // car.
                    float vel = 0.5f;
                    // rotZ is in degrees.
                    float r = MathHelper.ToRadians(rotZ);
                    float s = (float)Math.Sin(r);
                    float c = (float)Math.Cos(r);
                    
                    engine.Update(deltaTime, new Vector3(position.X - (s * vel), position.Y + (c * vel), position.Z + 0.5f));
                    if (ScreenManager.colMan.options.GameType == GameType.Infection)
                    {
                        infectedEmitter.Update(deltaTime, new Vector3(position.X - (s * vel), position.Y + (c * vel), position.Z + 0.5f));
                    }
                    // The hint times out after hintTimeout seconds, but only while racing and
                    // visible. DisplayHint stays set, so Transform can fade the last hint out.
                    if (ControlHint != ControlHint.None)
                    {
                        hintTimer += deltaTime;
                        if (hintTimer > hintTimeout)
                        {
                            ControlHint = ControlHint.None;
                        }
                    }
                }
                // Wheel smoke and rumble apply only when the car is on the ground. A pod samples
                // its centre and a car samples each of its four wheels.
                if (z == 0f)
                {
                    if (IsPodded)
                    {
                        DoWheelEffects(position);
                    }
                    else
                    {
                        DoWheelEffects(wheels.frontLOldPos);
                        DoWheelEffects(wheels.frontROldPos);
                        DoWheelEffects(wheels.BackLOldPos);
                        DoWheelEffects(wheels.BackROldPos);
                    }
                }

                if (state >= GameState.Race && DoDraw)
                {
                    Booster.Update(worldMatrix, EngineGlow, (movement.slideCharge / carDet.slideChargeMax) + (movement.boostCharge * 1f), movement.IsBoosting, deltaTime, Car);
                }

                // Rumble goes to the pad only for gamepad control during the race. The accumulated
                // values are sent once per frame.
                if  ((controlType == ControlType.XBox) && (state==GameState.Race))
                {
                    GamePad.SetVibration(inputIndex,lowFreqRumble,hiFreqRumble);
                }

                #endregion
            }
            else
            {
                engine.ParticlesPerSecond = 0;
            }
        }
        /// <summary>
        /// Chase camera. The goal sits camLength units along the body's facing, so -4.5 puts it 4.5
        /// behind and 2.5 up. Camera and look target each close a fraction deltaTime*rate of the
        /// gap every frame. At 60 fps and a rate of 5, that is 1/12 of the gap per frame.
        /// </summary>
        public void UpdateCamera(float deltaTime)
        {
            float a = body.rotation + MathHelper.ToRadians(camRotation);
            float s = (float)Math.Sin(a);
            float c = (float)Math.Cos(a);    
            float d = camLength;            
            float camHeight = 2.5f;
            float camFollowRate = 5;
            // A lone human gets a softer target follow of 10 than split screen's 15. Pre-race
            // slows both to 2 for the grid sweep.
            float targetFollowRate = ScreenManager.colMan.players.InPartyHumanPlayers.Length==1 ? 10f : 15f;
            if (state == GameState.PreRace)
            {
                camFollowRate = 2f;
                targetFollowRate = 2f;
            }
            Vector3 targetCamPos = new Vector3(body.position.X - (s * d), body.position.Y + (c * d), camHeight);
            camPos = oldCamPos + ((targetCamPos - oldCamPos) * deltaTime * camFollowRate);
            oldCamPos = camPos;
            camPos.Z = oldCamPos.Z;
            
            Vector3 targetTemp = new Vector3(body.position, z + 1f);
            // In the shop, the camera looks at the currently selected item slot just above ground
            // level.
            if (inShop)
            {
                Vector3 p = items[currentWeapon].worldMatrix.Translation;
                p.Z = z+0.3f;
                targetTemp = p;
            }
            target = oldTargetPos + ((targetTemp - oldTargetPos) * deltaTime * targetFollowRate);
            oldTargetPos = target;
            // The audio listener takes the car's facing but the camera's position, so 3D sounds
            // pan as heard from the camera.
            cameraListener.Forward = Forward;
            cameraListener.Position = camPos;
            cameraListener.Up = Up;
            cameraListener.Velocity = Velocity;
            // The low-frequency shake decays at 0.5 per second, so a 0.7 jolt from ejection fades
            // out in 1.4 seconds.
            headShakeLowFreq -= deltaTime * 0.5f;
            if (headShakeLowFreq < 0f)
            {
                headShakeLowFreq = 0f;
            }
        }

        /// <summary>
        /// Moves an AI car along the recorded best lap instead of through input physics.
        /// Ghost-based AI plays the lap back at performanceDelta speed with an eased race-line
        /// offset. Other AI takes targets from GhostData.GetGhostTargets. The body is then driven
        /// toward the target, and the body's velocity is set to match so collisions see the motion.
        /// Nothing happens without ghost data.
        /// </summary>
        private void DoBestLineSnap(float deltaTime)
        {
            if (ScreenManager.colMan.trackGhost.data.LapData.Count == 0)
                return;

            onTrackTime += deltaTime;
            performanceTickCount += deltaTime;
            // Eases the speed toward its target, capped by the class and target-position table.
            UpdateDelta(ref performanceDelta, targetPerformanceDelta * MaxPerformanceDeltas[(int)ScreenManager.colMan.options.Class, targetPosition], deltaTime);
            UpdateDelta(ref raceLineOffsetDelta, targetRaceLineOffsetDelta, deltaTime);
            GhostData data = ScreenManager.colMan.trackGhost.data;
            Vector3 gPos=new Vector3();
            Vector3 gRot = new Vector3();
            PlayerGhostPacket gPack = null;
            // Eases toward the target at about 10 times the remaining gap per second. The
            // non-ghost path uses 100, which follows almost exactly.
            float snap = 10f;            
            if (controlType==ControlType.GhostBasedAI)
            {
                // Converts elapsed time into ghost packets. For example, a 60 second lap of 600
                // packets gives 0.1 seconds per packet. From index 100, 1.5 seconds at 0.9 speed
                // gives 113.5, so the car blends halfway between packets 113 and 114. The modulo
                // wraps packet 599 on to 0.
                float dVal = onTrackIndex + (float)((onTrackTime * performanceDelta) / (data.LapTime.TotalSeconds / data.LapData.Count));
                float lerp = dVal - (int)dVal;
                int packIndex1 = ((int)dVal) % data.LapData.Count;
                int packIndex2 = (packIndex1 + 1) % data.LapData.Count;
                AIIndex = packIndex1;
                gPack = data.LapData[packIndex1];
                PlayerGhostPacket gPack2 = data.LapData[packIndex2];
                gPos = Vector3.Lerp(gPack.GetRaceLinePosition(raceLineOffsetDelta), gPack2.GetRaceLinePosition(raceLineOffsetDelta), lerp);
                gRot = Vector3.Lerp(gPack.Rotations, gPack2.Rotations, lerp);
            }
            else
            {
                data.GetGhostTargets(out AIIndex, out gPos, out gRot);
                gPack = data.LapData[AIIndex];
                snap = 100f;
            }
            
            Vector3 oldPos = position;
            // Moves a fraction deltaTime*snap toward the ghost point. At 60 fps and a snap of 10,
            // that is 1/6 of the gap per frame.
            position += ((gPos - position) * deltaTime * snap);
            Vector3 oldRot = new Vector3(rotX, rotY, rotZ);            
            // Keeps the turn under 180 degrees. For example, at rotZ 350 with a target of 10, the
            // target becomes 370, so the car turns +20 instead of -340.
            if (Math.Abs(rotZ - gRot.Z) > 180) // if bespoke snap is more than 180 degrees, rotation is going to do a loopy thing, so force (~quite ugly)
            {
                if (rotZ < gRot.Z)
                {
                    gRot.Z = gRot.Z - 360;
                }
                else
                {
                    gRot.Z = gRot.Z + 360f;
                }
            }
            oldRot += ((gRot - oldRot) * deltaTime * snap);
            rotX = oldRot.X;
            rotY = oldRot.Y;
            rotZ = oldRot.Z;

            // For real bodies, the frame's displacement divided by deltaTime becomes the physics
            // velocity and rotation, so the physics step lands on the snapped pose. Dummy objects
            // just copy the coordinates.
            if (!IsDummyObject)
            {
                Vector3 newPosition = position - oldPos;
                body.velocity = new Vector2(newPosition.X, newPosition.Y) / deltaTime;
                body.angularVelocity = 0;
                body.rotation = MathHelper.ToRadians(rotZ);
            }
            else
            {
                x = position.X;
                y = position.Y;
                z = position.Z;
            }
            
            // Wheel steering, boost and slide flags come from the packet, so effects match what
            // the ghost was doing.
            wheels.UpdateRotations(deltaTime, 1, gPack.Steering);
            movement.IsBoosting = gPack.IsBoosting;
            movement.sliding = gPack.IsSliding;
            movement.UpdateBoosters(this,deltaTime);
            // Every 2 seconds the timing restarts from the packet just reached. This stops
            // onTrackTime from piling up, and a new performanceDelta is then applied only from that
            // packet on.
            if (performanceTickCount > 2f)
            {

                performanceTickCount = 0f;
                UpdatePerformanceDeltaTargets();

                onTrackIndex = AIIndex;
                onTrackTime = 0f;

            }
            // AI only uses items once the race is running, not during pre-race or after finishing.
            if (state == GameState.Race)
            {
                DoAIWeapons();
            }
        }
        /// <summary>
        /// Adjusts the AI target pace from race position, where a lower lapPosition is further
        /// ahead. Ahead of the target position, the car slows to 0.8 on the inside line (0).
        /// Behind, it goes to full pace on the outside line (1). On target, it holds 0.9 on the
        /// middle line.
        /// </summary>
        private void UpdatePerformanceDeltaTargets()
        {
            if (lapPosition < targetPosition)
            {
                targetPerformanceDelta =0.8f;
                targetRaceLineOffsetDelta = 0f;
            }
            else if (lapPosition > targetPosition)
            {
                targetPerformanceDelta = 1f;
                targetRaceLineOffsetDelta = 1f;
            }
            else
            {
                targetPerformanceDelta = 0.9f;
                targetRaceLineOffsetDelta = 0.5f;
            }
        }
        /// <summary>
        /// Moves delta toward target by 0.5 per second of game time. Going from 0.8 to 1.0 takes
        /// 0.4 seconds. Equal values are left alone, and the last step may pass the target
        /// slightly.
        /// </summary>
        private void UpdateDelta(ref float delta, float target, float deltaTime)
        {
            if (delta < target)
            {
                delta += 0.5f * deltaTime;
            }
            else if (delta > target)
            {
                delta -= 0.5f * deltaTime;
            }
        }

        /// <summary>
        /// Friction above 0.75 while sliding puffs smoke at the sampled point. Rumble is only set
        /// on friction of exactly 1 during the race, at half the speed fraction. Several wheels
        /// write the same value.
        /// </summary>
        private void DoWheelEffects(Vector3 pos)
        {            
            float friction = ScreenManager.colMan.backGround.GetFriction(new Vector2(pos.X, pos.Y));
            if (movement.sliding && friction > 0.75f)
            {
                ScreenManager.colMan.particles.NewSmoke(pos, Vector3.Zero);
            }
            if ((friction == 1f) && (state==GameState.Race))
            {
                lowFreqRumble = SpeedDelta / 2f;
            }
        }

        /// <summary>
        /// Turns the car into a pod. Heal runs first, with carIndex's details, and then Car becomes
        /// the pod so ResizeBody uses pod size and weight. The boost of 2 throws the pod clear, and
        /// subtype arrays are rebuilt after IsPodded changes. In battle this can also fix the
        /// finishing place.
        /// </summary>
        public void EjectPod()
        {
            movement.boostCharge = 2f;
            headShakeLowFreq = 0.7f;
            Heal();
            Car = CarDetails.Pod;
            ResizeBody();
            IsPodded = true;
            wheels.IsVisible = false;
            ScreenManager.colMan.booms.New(3.0f, x,y,z);
            ScreenManager.colMan.PartyHUD.AddPenalty(this);
            ScreenManager.colMan.backGround.AddOil(position);
            if (ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                CalBattleResult();
            }
            ScreenManager.colMan.players.BuildSubTypeArrays();
            if (ControlHint == ControlHint.Eject)
            {
                ControlHint = ControlHint.None;
            }
        }
        /// <summary>
        /// Body mass is the car weight plus 1 for humans or minus 0.5 for AI, the same rule used by
        /// ResetPhysics.
        /// </summary>
        void ResizeBody()
        {
            body.scale = Car.size;
            body.mass = Car.weight + (controlType.IsHuman ? 1f : -0.5f);
        }
        /// <summary>
        /// Restores the full car from carIndex, resizes the body and heals. The subtype arrays are
        /// rebuilt after IsPodded is cleared.
        /// </summary>
        public void UndoPod()
        {            
            Car = CarDetails.List[carIndex].Clone();
            ResizeBody();
            Heal();          
            IsPodded = false;
            wheels.IsVisible = true;
            ScreenManager.colMan.players.BuildSubTypeArrays();
            ejectWarningCounter = 0f;
        }
        public PlayerInput GetInput(float deltaTime)
        {
            return ScreenManager.colMan.controls.GetInput(deltaTime, controlType, inputIndex,this);
        }

        /// <summary>
        /// Pre-race revving. Throttle adds 100*tY per second, the result is clamped to 1..100, and
        /// then a fraction deltaTime of the revs bleeds off. Full throttle hovers around 98 to 100,
        /// which trips the over-80 bang at the start. Half throttle settles near 50, which gives a
        /// boost of about 1.4.
        /// </summary>
        void RevEngine(float deltaTime, PlayerInput p)
        {
            EngineRevs += p.tY * 100 * deltaTime;
            if (EngineRevs > 100)
            {
                EngineRevs = 100;
            }
            else if (EngineRevs < 1)
            {
                EngineRevs = 1;
            }
            // Exceptions from the cue are caught and ignored, so revving continues if the pitch
            // cannot be set.
            try
            {
                engineSound.SetVariable("Pitch", EngineRevs / 100);
            }
            catch (Exception)
            {
            }
            EngineRevs -= EngineRevs * deltaTime;
        }

        /// <summary>
        /// The right shift steps the selection down, wrapping from 0 to the last slot, and keeps
        /// stepping while the slot is used or empty. The loop gives up after one extra pass of the
        /// array. For example, with slots {empty, used, filled} and slot 0 selected, the step wraps
        /// to 2 and stops. The left shift steps up through IncrementCurrentWeapon.
        /// </summary>
        void DoWeaponSelect(PlayerInput p, PlayerInput oldP)
        {
            if (p.shiftRight && !oldP.shiftRight)
            {
                //cycle weapons
                currentWeapon--;
                if (currentWeapon < 0)
                {
                    currentWeapon = items.Length - 1;
                }
                int counter = 0;
                while ((items[currentWeapon].used || items[currentWeapon].subType ==0) && counter < items.Length)
                {
                    currentWeapon--;
                    if (currentWeapon < 0)
                    {
                        currentWeapon = items.Length - 1;
                    }
                    counter++;
                }
            }

            if (p.shiftLeft && !oldP.shiftLeft)
            {
                IncrementCurrentWeapon();
            }
        }

        /// <summary>
        /// Steps the selection up, wrapping to 0, and skips used or empty slots for at most
        /// items.Length further steps. If no slot qualifies, it stops wherever the count runs out.
        /// </summary>
        private void IncrementCurrentWeapon()
        {
            currentWeapon++;
            if (currentWeapon >= items.Length)
            {
                currentWeapon = 0;
            }
            int counter = 0;
            while ((items[currentWeapon].used || items[currentWeapon].subType == 0) && counter < items.Length)
            {
                currentWeapon++;
                if (currentWeapon >= items.Length)
                {
                    currentWeapon = 0;
                }
                counter++;
            }
        }

        /// <summary>
        /// Makes an AI car fire inside track zones marked for items. It waits 2 seconds between
        /// shots and never fires on lap 1. The first unused slot whose item trigger matches the
        /// zone is selected. The car fires backwards when first or second (lapPosition below 2) and
        /// forwards otherwise. Setting i to items.Length ends the loop after one shot.
        /// </summary>
        public void DoAIWeapons()
        {           
            TrackItemTrigger Trigger = ScreenManager.colMan.backGround.GetAIItemZone(new Vector2(x, y));
            if (Trigger == TrackItemTrigger.None || ShootWaitCount < 2 || lapCount == 1)
            {
                return;
            }
            else
            {                
                for (int i = 0; i < items.Length;i++ )
                {
                    if (!items[i].used && ScreenManager.colMan.playerItems.ItemDefs[items[i].subType].Trigger == Trigger)
                    {
                        currentWeapon = i;
                        if (lapPosition < 2)
                        {
                            DoShoot(false);
                        }
                        else
                        {
                            DoShoot(true);
                        }
                        i = items.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Fires the selected item. Calls within 0.05 seconds of the last shot, or while podded,
        /// are ignored, and only race and battle modes shoot. Backward shots add 180 degrees to
        /// rotZ and lose the 40 launch height. A successful shot zeroes ShootWaitCount and marks
        /// the slot used.
        /// </summary>
        public void DoShoot(bool isForward)
        {
            if ((ShootWaitCount < 0.05f) || IsPodded)
            {
                return;
            }
            if (((ScreenManager.colMan.options.GameType == GameType.Race) || (ScreenManager.colMan.options.GameType == GameType.Battle)) && (currentWeapon < items.Length))
            {
                PlayerItemType t = (PlayerItemType)items[currentWeapon].subType;
                float rot = isForward ? rotZ : rotZ + 180;
                float height = isForward ? 40 : 0;
                if (items[currentWeapon].ReadyToShoot && t != PlayerItemType.None)
                {
                    switch (t)
                    {
                        case PlayerItemType.RocketSalvo:
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ShootRocket, this);
                            ScreenManager.colMan.bullets.New(x, y, z, body.velocity.X, body.velocity.Y, rot, height, 2.3f, BulletType.Rocket, this, maskColour);
                            break;
                        case PlayerItemType.HeatSeeker:
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ShootRocket, this);

							int targetPlayerId = -1;
							if (lapPosition > 0) // Stop 1st position Heat-seeking
							{
                                // Locks on to the car exactly one place ahead. The leader, at
                                // lapPosition 0, keeps targetPlayerId at -1.
                                PlayerObject lockOnPlayer = ScreenManager.colMan.players.InGamePlayers.Where(p => p.lapPosition == lapPosition - 1).FirstOrDefault();
                                if (lockOnPlayer != null)
                                {
                                    targetPlayerId = lockOnPlayer.pNumber;
                                }
                            }

                            ScreenManager.colMan.bullets.New(x, y, z, body.velocity.X, body.velocity.Y, rot, height, 2.3f, BulletType.HeatSeeker, this, maskColour, targetPlayerId);
                            break;
                        case PlayerItemType.Mine:
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ShootMine, this);
                            ScreenManager.colMan.bullets.New(x, y, z, body.velocity.X, body.velocity.Y, rotZ + 180, 0, 2.4f, BulletType.Mine, this, maskColour);
                            break;
                        // An AI boost knocks the car off the ghost line, so the boost acts through
                        // normal movement instead of being snapped away.
                        case PlayerItemType.Boost:
                            if (!controlType.IsHuman)
                            {
                                BreakBestLineSnap();
                            }
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.BoostPad, this);
                            movement.boostCharge = 2f;
                            break;
                        // Flares aim at the nearest bullet from bullets.FindClosest when one
                        // exists, and otherwise follow the normal shot direction.
                        case PlayerItemType.Flare:
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ShootRocket, this);
                            int closestIndex = ScreenManager.colMan.bullets.FindClosest(x, y,this);
                            if (closestIndex > -1)
                            {
                                BulletObject closestBullet = ScreenManager.colMan.bullets.objects[closestIndex] as BulletObject;                                
                                float angle = PooMath.AngleTo(rotZ, body.position, closestBullet.body.position);
                                ScreenManager.colMan.bullets.New(x, y, z, body.velocity.X, body.velocity.Y, angle, height, 2.3f, BulletType.Flare, this, maskColour);
                            }
                            else
                            {
                                ScreenManager.colMan.bullets.New(x, y, z, body.velocity.X, body.velocity.Y, rot, height, 2.3f, BulletType.Flare, this, maskColour);
                            }
                            break;
                        case PlayerItemType.EMD:
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ShootEMD, this);
                            ScreenManager.colMan.booms.NewExpander(15f, x, y, z, this);
                            break;
                        case PlayerItemType.FiftyCal:
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.Shoot50Cal, this);
                            IsShootingRail = true;
                            break;
                    }
                    ShootWaitCount = 0f;
                    items[currentWeapon].Use();
                }
                // Checked after the fire attempt. A one-shot item lowers the count and moves the
                // selection to the next usable slot. The shot direction is tallied in stats either
                // way.
                if (!items[currentWeapon].Rechargable)
                {
                    currentItemCount--;
                    IncrementCurrentWeapon();
                }
                if (isForward)
                {
                    stats.shotsFiredForward++;
                }
                else
                {
                    stats.shotsFiredBackwards++;
                }
            }
        }

        /// <summary>
        /// Fires the first unused defensive item without changing the player's selection. DoShoot
        /// may move currentWeapon, so the saved index is restored afterwards.
        /// </summary>
        private void DoShootDefence()
        {
            int tempWeapon = currentWeapon;
            for (int i = 0; i < items.Length; i++)
            {
                PlayerItem item = items[i];
                if (!item.used && item.Def.IsDefence)
                {
                    currentWeapon = i;
                    DoShoot(true);
                    i = items.Length;
                }
            }
            currentWeapon = tempWeapon;
        }

        /// <summary>
        /// Clamps a value to the range -4..4. For example, 6.2 becomes 4 and -5 becomes -4.
        /// </summary>
        float normalizeDiff(float diff)
        {
            if (diff > 4)
            {
                diff = 4;
            }
            else if (diff < -4)
            {
                diff = -4;
            }
            return diff;
        }

        /// <summary>
        /// Any bump drops an AI car off the ghost line, so the collision response comes from
        /// physics instead of being snapped over.
        /// </summary>
        public override void DoBump(PhysicsObject otherObj)
        {
            if (!controlType.IsHuman)
            {
                BreakBestLineSnap();
            }
            base.DoBump(otherObj);
        }

        public void DoInfect()
        {
            IsInfected = true;
            Colour = _InfectedColour;
            infectedEmitter.ParticlesPerSecond = 50f;
            SetHint(ControlHint.Chase);
        }

        /// <summary>
        /// Grows the target size by a quarter, so a size of 1 becomes 1.25, and takes one hit with
        /// no source.
        /// </summary>
        public override void HitEnemy(ref CollectionManager colMan)
        {
            tSize = size + (size / 4);            
            Hit(1,null);
        }

        /// <summary>
        /// Bullets do nothing while the post-hit invincibility lasts. Otherwise they shake the
        /// camera, spawn a firework and deal one hit credited to the shooter.
        /// </summary>
        public override void HitBullet(BaseObject source)
        {
            if (IsInvincible) return;
            headShakeLowFreq = 0.5f;
            ScreenManager.colMan.particles.NewFirework(position);
            Hit(1, source);
        }
        /// <summary>
        /// In battle, a podded car that rams another visible car deals it a hit and destroys
        /// itself. In infection, contact with an infected car infects this one and adds an award to
        /// the infector.
        /// </summary>
        public override void HitPlayer(PlayerObject p)
        {
            if (ScreenManager.colMan.options.GameType == GameType.Battle)
            {
               
                if (p != this && IsPodded && this.IsVisible && p.IsVisible)
                {
                    p.Hit(1, this);
                    DestroyCar();
                }
            }
            else if (ScreenManager.colMan.options.GameType == GameType.Infection)
            {
                if (p != this)
                {
                    if (p.IsInfected && !IsInfected)
                    {
                        DoInfect();

                        if (p.stats.awardString != InfectMessage)
                           p.stats.awardString = InfectMessage;

                        p.stats.awardTotal++;
                    }
                }
            }
        }

        /// <summary>
        /// Sparks fly from the contact point. In a race, a car that moved under 0.1 units this
        /// frame (squared distance under 0.01) builds stallCount from the global frame time. After
        /// 2 seconds an AI car is made to fall, which sends it through killFell to a respawn. A
        /// human gets the Stuck hint and can press the defence button to do the same.
        /// </summary>
        public override void HitWall(Vector2 contactPos, Vector2 normal)
        {
            base.HitWall(contactPos, normal);
            ScreenManager.colMan.particles.NewSpark(new Vector3(contactPos, z + 0.15f + ((float)rand.NextDouble() * 0.4f)), new Vector3(normal * (2f * (float)rand.NextDouble()), (2f * (float)rand.NextDouble())));
            if (ScreenManager.colMan.options.GameType == GameType.Race)
            {
                if (updateDistDiffSqrd < (1.0E-002))
                {
                    stallCount += ScreenManager.colMan.lastDeltaTime;
                    if (!controlType.IsHuman)
                    {
                        if (stallCount > 2.0)
                        {
                            IsFalling = true;
                        }
                    }
                    else
                    {
                        if (stallCount > 2f)
                        {
                            SetHint(ControlHint.Stuck);
                            if (LastInput.shoot5)
                            {
                                IsFalling = true;
                            }
                        }
                    }
                }
                else
                {
                    // Any real movement clears the stall and removes a pending Reverse hint.
                    if ((stallCount > 0f) && (ControlHint == ControlHint.Reverse))
                    {
                        SetHint(ControlHint.None);
                    }
                    stallCount = 0f;
                }
            }
            else
            {
                if ((stallCount > 3f) && (ControlHint == ControlHint.None) && (movement.Throttle >= 0f))
                {
                    SetHint(ControlHint.Reverse);
                }
            }
        }

        /// <summary>
        /// Applies one hit. It drops coins while racing, adds car damage and clamps the hit count
        /// to the car's limit, then starts 2 seconds of invincibility. At the limit, battle ejects
        /// the car or destroys a pod. Other modes eject AI cars at once but leave humans to eject
        /// themselves.
        /// </summary>
        public override int Hit(int amount, BaseObject source)
        {
            if (state == GameState.Race)
            {
                HalveCoins();
            }
            if (!IsPodded)
            {
                movement.carDet.DoDamage();                
                if (movement.carDet.hitCount > Car.HitPoints)
                {
                    movement.carDet.hitCount = Car.HitPoints;
                }
            }
            invincibleCount = 0f;
            IsInvincible = true;
            if (state != GameState.Finished)
            {
                if (movement.carDet.hitCount >= Car.HitPoints)
                {
                    if (ScreenManager.colMan.options.GameType == GameType.Battle)
                    {
                        if (IsPodded)
                        {
                            DestroyCar();
                        }
                        else
                        {                            
                            EjectPod();
                            SetHint(ControlHint.Ram);
                        }
                    }
                    else
                    {
                        if (!IsPodded)
                        {
                            if (controlType.IsHuman)
                            {
                                // Each hit taken at the limit while still in the car cuts
                                // acceleration and slide capacity by a quarter. These compound, so
                                // three hits leave 0.75^3, about 0.42, of the original. Car
                                // belongs to this player alone after UndoPod, so the shared list
                                // is not changed.
                                Car.acc = Car.acc * 0.75f;
                                Car.slideChargeMax = Car.slideChargeMax * 0.75f;
                                SetHint(ControlHint.Eject);
                            }
                            else
                            {
                                EjectPod();
                            }
                        }
                    }
                }
            }
            // The shooter's hit stat counts only hits whose source is a player.
            PlayerObject pSource = source as PlayerObject;
            if (pSource != null)
            {
                pSource.stats.hits++;
            }
            ScreenManager.colMan.audioManager.Play3DCue(noSound, this);
            return 0;
        }

        /// <summary>
        /// Drops half the coins, rounded down, and keeps the rest. For example, 7 coins drop 3 and
        /// keep 4, and 1 coin drops none.
        /// </summary>
        public void HalveCoins()
        {
            int dropped = galdalorMeter / 2;
            for (int i = 0; i < dropped; i++)
            {
                ScreenManager.colMan.collectibles.New(x, y, z + 1f, CollectibleType.coin, true);
            }
            galdalorMeter -= dropped;
        }

        /// <summary>
        /// Knocks the car out for good. In battle, the finish goes through FinishBattle. In other
        /// modes, lapPosition becomes 8, which hides the position billboard. Only a pod disappears
        /// entirely, and the Out hint is set before state becomes Finished blocks further hints.
        /// </summary>
        private void DestroyCar()
        {
            headShakeLowFreq = 0.7f;
            ScreenManager.colMan.booms.New(3f, position.X, position.Y, 0f);
            ScreenManager.colMan.backGround.AddOil(position);
            movement.carDet.Destroy();
            if (ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                FinishBattle();
            }
            else
            {
                lapPosition = 8;
            }
            if (IsPodded)
            {
                this.IsVisible = false;
            }
            state = GameState.Finished;
            SetHint(ControlHint.Out);
        }

        /// <summary>
        /// Adds coins, capped at 30 so the meter never outgrows the coin trail.
        /// </summary>
        public void AddGaldalor(int amount)
        {
            galdalorMeter += amount;
            if (galdalorMeter > 30)
            {
                galdalorMeter = 30;
            }
        }

        public override void kill()
        {
            life = 0;
        }

        /// <summary>
        /// Handles a car falling off the track. In race and time trial, it takes a penalty and
        /// respawns 10 units up at the last passed marker, or at the next marker early in the lap,
        /// or at (100,100) when there is none. In battle, the car is destroyed and finished. In
        /// infection, it respawns at the first start position. In every mode, velocities and
        /// charges are cleared afterwards.
        /// </summary>
        public override void killFell()
        {
            if (ScreenManager.colMan.options.GameType == GameType.Race || ScreenManager.colMan.options.GameType == GameType.TimeTrial)
            {
                ScreenManager.colMan.booms.New(3f, position.X, position.Y, position.Z);
                ScreenManager.colMan.audioManager.Play3DCue(SoundCue.FallOut, this);
                ScreenManager.colMan.PartyHUD.AddPenalty(this);
                LapMarker lm = nextLapMarker;
                // Past the second marker, the respawn uses the marker just crossed. For example, a
                // lapMarkerCount of 5 picks marker 4, if that index is in the list.
                if (lapMarkerCount > 2)
                {
                    int Index = lapMarkerCount - 1;
                    if (Index < 0)
                    {
                        Index = ScreenManager.colMan.floors.lapMarkerCount - 1;
                    }
                    if (Index < ScreenManager.colMan.floors.lapMarkers.Count)
                    {
                        lm = ScreenManager.colMan.floors.lapMarkers[Index];
                    }
                }
                if (!controlType.IsHuman)
                {
                    BreakBestLineSnap();
                }
                if (lm == null)
                {
                    SetPosition(new Vector3(100, 100, 0f));

                }
                else
                {
                    SetPosition(lm.position);
                    body.rotation = lm.body.rotation;
                }
                z = 10f;
                velZ = 0f;
                IsFalling = false;
                movement.dirtOnTyres = 0f;
                movement.friction = 1f;
                movement.dirtFriction = 1f;
                movement.Throttle = 0f;
                body.velocity = Vector2.Zero;
            }
            else if (ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                ScreenManager.colMan.booms.New(3f, position.X, position.Y, position.Z);
                ScreenManager.colMan.audioManager.Play3DCue(SoundCue.FallOut, this);
                movement.carDet.Destroy();
                FinishBattle();
            }
            else if (ScreenManager.colMan.options.GameType == GameType.Infection)
            {
                ScreenManager.colMan.booms.New(3f, position.X, position.Y, position.Z);
                ScreenManager.colMan.audioManager.Play3DCue(SoundCue.FallOut, this);
                FloorsObject fob = ScreenManager.colMan.floors.startPositions[0];
                SetPosition(fob.position);
                lapMarkerCount = 0;
                body.rotation = fob.body.rotation;
                if (ScreenManager.colMan.options.GameType == GameType.Battle)
                {
                    body.rotation = MathHelper.ToRadians(PooMath.FindAngle(new Vector2(body.position.X, body.position.Y), new Vector2(100f, 100f)));
                }
                z = 10f;
                velZ = 0f;
                IsFalling = false;
                movement.dirtOnTyres = 0f;
            }
            body.velocity = new Vector2();
            velX = 0f;
            velY = 0f;
            movement.boostCharge = 0f;
            movement.slideCharge = 0f;
        }

        /// <summary>
        /// Builds the car's world matrix and those of its parts, then queues per-frame drawing: pod
        /// or car body, head or avatar, held items, coin trail, shadow, balloon, position and hint
        /// billboards. XNA multiplies row vectors, so each product applies its left factor first:
        /// scale, then rotate, then translate.
        /// </summary>
        public override Matrix Transform()
        {
            Matrix baseScale = Matrix.CreateScale(tSize);
            Matrix baseCarTrans = Matrix.CreateTranslation(position);

            Matrix baseCarZ = Matrix.CreateRotationZ(MathHelper.ToRadians(rotZ));


            Matrix baseCar =  Matrix.Multiply(baseScale, Matrix.Multiply(baseCarZ, baseCarTrans));
            Matrix dCar;
            // A pod pitches by rotY around its own Y axis. The head rides 0.1 forward and 0.7 up,
            // and the two pod wheels sit 0.2 in front of and behind the centre.
            if (IsPodded)
            {
                Matrix baseCarY = Matrix.CreateRotationY(MathHelper.ToRadians(rotY));
                dCar = Matrix.Multiply(baseScale, Matrix.Multiply(baseCarY, Matrix.Multiply(baseCarZ, baseCarTrans)));
                galdalorMatrix = Matrix.Multiply(        
                    Matrix.CreateTranslation(new Vector3(0f, 0.1f, 0.7f )),
                    dCar);

                galdalorBaseMatrix = Matrix.Identity;

                head.worldMatrix = galdalorMatrix;

                fPodWheel = Matrix.Multiply(Matrix.CreateTranslation(new Vector3(0, 0.2f, 0)), baseCar);

                rPodWheel = Matrix.Multiply(Matrix.CreateTranslation(new Vector3(0, -.2f, 0)), baseCar);
                                
                if (DoDraw)
                {
                    ScreenManager.colMan.playerDecoration.Add(dCar, PlayerDecorationType.PodBike, this.maskColour);
                    // A headIndex past the built-in head types uses an avatar positioned from the
                    // head matrix. Otherwise the pod's head decoration is queued.
                    if (headIndex >= ScreenManager.colMan.heads.typeCount)
                    {
                        Avatar.World = Matrix.Multiply(PlayerCollection.GaldalorMatrix, galdalorMatrix);
                    }
                    else
                    {
                        ScreenManager.colMan.playerDecoration.Add(dCar, PlayerDecorationType.PodGaldalor, this.maskColour);
                    }
                }
            }
            else
            {
                if (wheels != null)
                {
                    wheels.UpdateParentMatrix(baseCar);
                }

                CarDetails carDetail = CarDetails.List[carIndex];
                
                // Car tilt comes from rotX around Y (negated) and rotY around X, raised to the
                // car's body height before rotZ is applied.
                Matrix baseCarX = Matrix.Multiply(Matrix.CreateRotationY(MathHelper.ToRadians(-rotX)), Matrix.CreateRotationX(MathHelper.ToRadians(rotY)));
                dCar = Matrix.Multiply(baseCarX, Matrix.CreateTranslation(new Vector3(x, y, carDetail.bodyHeight + z)));
                Matrix.Multiply(ref baseCarZ, ref dCar, out dCar);
                Matrix.Multiply(ref baseScale, ref dCar, out dCar);
                

                float sin = (float)Math.Sin(MathHelper.ToRadians(rotZ));
                float cos = (float)Math.Cos(MathHelper.ToRadians(rotZ));
                // The head offset is rotated by rotZ by hand, so headPos.Y runs along Forward. At
                // rotZ 90 with headPos.Y of 0.5, the head sits 0.5 toward -X.
                Matrix headTrans = Matrix.Multiply(Matrix.CreateTranslation(new Vector3(-sin * carDetail.headPos.Y, cos * carDetail.headPos.Y, carDetail.headPos.Z)), Matrix.CreateTranslation(new Vector3(x, y, carDetail.bodyHeight + z)));
                

                Matrix.Multiply(ref baseCarX, ref headTrans, out galdalorBaseMatrix );
                Matrix.Multiply(ref baseCarZ,ref galdalorBaseMatrix,out galdalorBaseMatrix);
                float offX = sin * rotY;
                float offY = cos * rotY;
                galdalorHeadMatrix = Matrix.Multiply(
                    Matrix.CreateRotationX(MathHelper.ToRadians(offY * 4)),
                    Matrix.CreateRotationZ(MathHelper.ToRadians(offX * 4)));
                // The head leans four times as far as the body tilt, so it exaggerates the car's
                // roll and pitch.
                galdalorMatrix = Matrix.Multiply(baseCarZ,
                    Matrix.Multiply(Matrix.Multiply(Matrix.CreateRotationY(MathHelper.ToRadians(-rotX*4)), Matrix.CreateRotationX(MathHelper.ToRadians(rotY*4))), headTrans));
                
                head.worldMatrix = galdalorMatrix;
                head.maskColour = this.maskColour;

                if (headIndex >= ScreenManager.colMan.heads.typeCount)
                {
                    Avatar.World = Matrix.Multiply(PlayerCollection.GaldalorMatrix, galdalorBaseMatrix);
                }
                else if (DoDraw)
                {
                    ScreenManager.colMan.playerDecoration.Add(galdalorBaseMatrix, PlayerDecorationType.Body, this.maskColour);
                }
            }

            // The shadow keeps the car's heading but sits flat on the ground at z 0.
            shadowMatrix = Matrix.Multiply(baseCarZ, Matrix.CreateTranslation(new Vector3(x, y, 0)));
            
            // Held items and the coin trail are only drawn in race and battle modes. Both hang
            // behind the car at half its length plus 0.4.
            if (ScreenManager.colMan.options.GameType == GameType.Race || ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                Matrix m = Matrix.Multiply(baseCarZ, Matrix.CreateTranslation(new Vector3(x, y, z)));

                float offset = -Car.size.Y / 2f - 0.4f;

                //Items at the shops and race!
                if (!IsPodded)
                {
                    if (DoDraw)
                    {
                        float zheight = 0.01f;
                        float itemScale = 0.6f;
                        int counter = currentWeapon;
                        if (inShop)
                        {
                            counter = 0;
                        }
                        // Overwrites the count with the slot total of 3 before layout. Spacing 0.6
                        // then gives an offSet of 0.6 and slot x positions of -0.6, 0 and 0.6.
                        currentItemCount = items.Length;
                        float offSet = (itemScale * (currentItemCount - 1)) * 0.5f;
                        int itemCount = 0;
                        Matrix weaponScale = Matrix.CreateScale(0.65f);
                        for (int i = 0; i < items.Length; i++)
                        {
                            // Outside the shop, the walk starts at the selected slot, so the
                            // current weapon is drawn first (leftmost). With currentWeapon 1 the
                            // order is 1, 2, 0. Only drawn items advance itemCount, so the icons
                            // close up.
                            PlayerItem item = items[counter];
                            item.TargetPos = new Vector3(-offSet + (itemCount * itemScale), offset, zheight);

                            // In the shop, counter starts at 0, so i and the slot index match.
                            // Every slot is laid out and the selected one gets a shadow. An empty
                            // selected slot is the only one skipped.
                            if (inShop)
                            {
                                item.worldMatrix = Matrix.CreateTranslation(item.Pos) * m;
                                if (i == currentWeapon)
                                {
                                    ScreenManager.colMan.shadows.Add(item.worldMatrix, 4);
                                }
                                Vector4 showMask = this.maskColour;

                                if (i != currentWeapon || item.subType > 0)
                                {
                                    ScreenManager.colMan.playerItems.Add(weaponScale * Matrix.CreateRotationZ(item.rotZ) * item.worldMatrix, item.subType, showMask);
                                }
                                itemCount++;
                            }
                            else
                            {
                                // Outside the shop, only unused filled slots are placed, and only
                                // ready ones are drawn. The i == 0 shadow marks the leading icon.
                                if (!item.used && item.subType > 0)
                                {
                                    item.worldMatrix = Matrix.CreateTranslation(item.Pos) * m;
                                    if (i == 0)
                                    {
                                        ScreenManager.colMan.shadows.Add(item.worldMatrix, 4);
                                    }
                                    Vector4 showMask = this.maskColour;
                                    if (item.ReadyToShoot)
                                    {
                                        ScreenManager.colMan.playerItems.Add(weaponScale * Matrix.CreateRotationZ(item.rotZ) * item.worldMatrix, item.subType, showMask);
                                    }
                                    itemCount++;
                                }
                            }
                            counter++;
                            if (counter >= items.Length)
                            {
                                counter = 0;
                            }
                        }
                    }
                }
                Matrix collScale = Matrix.CreateScale(0.5f) * baseCarZ;                
                // Coins start behind the pod at -0.8, or 0.2 past the item row when items are
                // held.
                float offset2 = IsPodded ? -0.8f : currentItemCount > 0 ? offset - 0.2f : offset;
                Matrix C2 = Matrix.CreateTranslation(new Vector3(0f, offset2, 0.01f)) * m;
                if (galdalorMeter > 30)
                {
                    galdalorMeter = 30;
                }
                // Each coin spring chases the one before it, and the first chases C2, so the coins
                // form a trailing chain of up to 30.
                for (int i = 0; i < galdalorMeter; i++)
                {
                    CoinTrail[i].Update(C2, ScreenManager.colMan.lastDeltaTime);
                    if (!inShop && DoDraw)
                    {
                        ScreenManager.colMan.collectibles.Add(collScale * CoinTrail[i].World, 2);
                    }
                    C2 = CoinTrail[i].World;
                }
            }


            // Shadow index 0 is the pod shadow, and cars use 1 plus their subtype. No shadow is
            // drawn off the track or below ground.
            if (active && position.Z>=0f && ScreenManager.colMan.backGround.IsOnTrack(position) && DoDraw)
            {
                ScreenManager.colMan.shadows.Add(shadowMatrix, IsPodded ? 0 : 1 + subType);
            }

            #region AVATAR EXTRAS

            // The balloon anchors to the head matrix for built-in heads, or to avatar bone 19 once
            // the avatar is ready. Otherwise it keeps last frame's anchor.
            if (headIndex < CollectionManager.GALDALORHEADS)
            {
                BalloonBaseMatrix = galdalorMatrix;
            }
            else
            {
                if (Avatar.State == AvatarRendererState.Ready)
                {
                    if (IsPodded)
                    {
                        PooMath.BonesToWorldSpace(Avatar, ScreenManager.colMan.players.AvatarPodAnimation.BoneTransforms, bonesWorldSpace);
                    }
                    else
                    {
                        PooMath.BonesToWorldSpace(Avatar, ScreenManager.colMan.players.AvatarCarAnimation.BoneTransforms, bonesWorldSpace);
                    }

                    BalloonBaseMatrix = PlayerCollection.AvatarBalloonMatrix * bonesWorldSpace[19];
                }
            }

            Matrix offSetZ = Matrix.CreateTranslation(new Vector3(0f, 0f, 0.38f));
            // The balloon swells with penalties. With 4 penalties it scales 1.2 wide and 1.4 tall,
            // 0.38 above its anchor.
            BalloonMatrix = Matrix.CreateScale(new Vector3(1f + (stats.penaltyCount * 0.05f), 1f, 1f + (stats.penaltyCount * 0.1f))) * offSetZ * BalloonBaseMatrix;

            #endregion

            if (DoDraw)
            {
                if (WarningLevel > 0)
                {
                    ScreenManager.colMan.playerDecoration.Add(galdalorMatrix, PlayerDecorationType.Warning, Vector4.One);
                }
                if (stats.penaltyCount > 0)
                {
                    ScreenManager.colMan.playerDecoration.Add(BalloonBaseMatrix, PlayerDecorationType.BalloonHat, Vector4.One);
                    ScreenManager.colMan.playerDecoration.Add(BalloonMatrix, PlayerDecorationType.Balloon, Vector4.One);
                }
                Vector3 Offset = new Vector3(0, 0, 0.5f);
                // The billboard frame is the race place itself, so places 0 to 7 map to frames.
                // Values of 8 or more hide it.
                if (lapPosition < 8)
                {
                    ScreenManager.colMan.billBoards.Add(new BillBoardObject(BalloonBaseMatrix.Translation + Offset, (BillBoardFrame)lapPosition, 1f));
                }
                // Hint billboards fade in over a quarter second (4 per second) while a hint is
                // active. They fade out again using DisplayHint, which keeps the last hint after
                // ControlHint is cleared.
                if (ControlHint != ControlHint.None)
                {
                    hintDelta += ScreenManager.colMan.lastDeltaTime * 4;
                    if (hintDelta > 1f)
                    {
                        hintDelta = 1f;
                    }
                    ScreenManager.colMan.billBoards.Add(new BillBoardObject(BalloonBaseMatrix.Translation + Offset, BillBoardFrame.Up_Arrow + (int)DisplayHint, hintDelta));
                }
                else
                {
                    hintDelta -= ScreenManager.colMan.lastDeltaTime * 4;
                    if (hintDelta < 0f)
                    {
                        hintDelta = 0f;
                    }
                    else
                    {
                        ScreenManager.colMan.billBoards.Add(new BillBoardObject(BalloonBaseMatrix.Translation + Offset, BillBoardFrame.Up_Arrow + (int)DisplayHint, hintDelta));
                    }
                }
            }
            return dCar;
        }

        /// <summary>
        /// Builds a new physics body from the car's size and weight, with the same human and AI
        /// mass rule as ResizeBody, and registers it with the world. Ghost cars cannot be bumped.
        /// </summary>
        internal void ResetPhysics()
        {
            CarDetails carDet = CarDetails.List[carIndex];
            body = new RigidBody().Set(this, carDet.size, default(Vector2), carDet.weight + (controlType.IsHuman ? 1f : -0.5f));
            ScreenManager.colMan.physics.Add(body);
            body.friction = 0.01f;
            body.bodyType = BodyType.Player;
            body.playerNumber = pNumber;
            z = 0f;
            velZ = 0f;
            IsFalling = false;
            this.bumpable = controlType != ControlType.Ghost;
            movement.slideCharge = 0f;
            wheels.IsVisible = true;
            head.IsVisible = true;
            
        }

        /// <summary>
        /// Free look starts along the car's current heading, level.
        /// </summary>
        public void InitFreeLook()
        {
            freeLookRotZ = body.rotation;
            freeLookRotY = 0f;
        }

        /// <summary>
        /// Free-look movement. The right stick turns and pitches, and the left stick moves forward
        /// and strafes at 10 units per second along the look heading. The strafe direction is the
        /// heading turned 90 degrees. Throttle raises the camera.
        /// </summary>
        public void UpdateFreeLookCamera(float deltaTime)
        {
            PlayerInput p = GetInput(deltaTime);
            freeLookRotZ -= p.rightStick.X * deltaTime;
            freeLookRotY += p.rightStick.Y * deltaTime;
            float defSpeed = 10f;
            float s = (float)Math.Sin(freeLookRotZ);
            float c = (float)Math.Cos(freeLookRotZ);
            camPos.X -= s * deltaTime * p.leftStick.Y * defSpeed;
            camPos.Y += c * deltaTime * p.leftStick.Y * defSpeed;
            float newRotZ = freeLookRotZ + MathHelper.ToRadians(90);
            float sx = (float)Math.Sin(newRotZ);
            float sx2 = (float)Math.Cos(newRotZ);
            camPos.X += sx * deltaTime * p.leftStick.X * defSpeed;
            camPos.Y -= sx2 * deltaTime * p.leftStick.X * defSpeed;
            camPos.Z += p.tY * deltaTime;
        }

        /// <summary>
        /// In free look, the view points 10 units along the rotated Y axis, with up also rotated.
        /// Otherwise it is the chase view with two circular shakes. The fast one runs at 80 times
        /// tickCount and scales with boost and slide charge. The slow one runs at 30 times
        /// tickCount, with radius headShakeLowFreq.
        /// </summary>
        public Matrix GetCamera()
        {
            if (ScreenManager.colMan.IsFreeLook)
            {
                Matrix m = Matrix.CreateRotationX(freeLookRotY) * Matrix.CreateRotationZ(freeLookRotZ);

                Vector3 lookPoint = new Vector3(0f, 10f, 0f);
                Vector3 transformedPoint = Vector3.Transform(lookPoint, m);
                Vector3 finalTarget = camPos + transformedPoint;

                Vector3 upPoint = new Vector3(0f, 0f, 1f);
                Vector3 upDir = Vector3.Transform(upPoint, m);

                return Matrix.CreateLookAt(camPos, finalTarget, upDir);
                                
            }
            else
            {
                Vector3 finalCameraDelta = Vector3.Zero;
                if (headShakeHighFreq > 0f)
                {
                    float phase = tickCount * 80f;
                    float s = (float)Math.Sin(phase);
                    float c = (float)Math.Cos(phase);
                    float amount = headShakeHighFreq * ((movement.boostCharge / 2f) + (movement.slideCharge / Car.slideChargeMax * 0.5f));
                    finalCameraDelta.X = s * amount;
                    finalCameraDelta.Y = c * amount;
                }
                if (headShakeLowFreq > 0f)
                {
                    float phase = tickCount * 30f;
                    float s = (float)Math.Sin(phase);
                    float c = (float)Math.Cos(phase);
                    float amount = headShakeLowFreq;
                    finalCameraDelta.X += s * amount;
                    finalCameraDelta.Y += c * amount;
                }
                return Matrix.CreateLookAt(camPos + finalCameraDelta, target, new Vector3(0f, 0f, 1f));
            }
        }

        /// <summary>
        /// Accepts a marker only 1 to 5 numbers ahead of the last one, or marker 0 right after the
        /// final marker, so skipped markers and backward driving are ignored. For example, from
        /// marker 3, markers 4 to 8 count. Marker 0 runs the per-mode lap logic before the marker
        /// is recorded.
        /// </summary>
        internal void IncrementLapCounter(int itemNumber, LapMarker nextMarker)
        {
            if (itemNumber > lapMarkerCount && itemNumber <= lapMarkerCount + 5 || itemNumber == 0 && lapMarkerCount == ScreenManager.colMan.floors.lapMarkerCount - 1)
            {
                if (itemNumber == 0)
                {
                    if (ScreenManager.colMan.options.GameType == GameType.Race)
                    {
                        // An AI car on the ghost line restarts its playback timing at packet 0
                        // with each new lap.
                        if (!controlType.IsHuman && onTrack)
                        {
                            onTrackIndex = 0;
                            onTrackTime = 0f;
                        }
                        if ((controlType.IsHuman && lapCount==1) && (stats.ShotsFired == 0) && HasItems && !IsPodded)
                        {
                            SetHint(ControlHint.Shoot);
                        }
                        // Laps count only while both the game and this car are in the Race state.
                        // The lap time is still reset at every crossing.
                        if (ScreenManager.colMan.options.State == GameState.Race && state == GameState.Race)
                        {
                            lapCount++;
                            LapTimes.Add(new TimeSpan(0, 0, 0, 0, (int)(lapTime * 1000)));
                            BuildPrevLapTimeStrings();
                        }
                        lapTime = 0f;
                        // With LapCount 3, reaching lap 3 plays the last-lap cue, and the next
                        // crossing makes lapCount 4 and finishes.
                        if (lapCount == ScreenManager.colMan.options.LapCount)
                        {
                            if (controlType.IsHuman)
                            {
                                ScreenManager.colMan.audioManager.soundBank.PlayCue("RaceLastLap");
                                SetHint(ControlHint.FinalLap);
                            }
                        }
                        else if (lapCount > ScreenManager.colMan.options.LapCount)
                        {
                            FinishRace();
                        }
                        else
                        {
                            if (controlType.IsHuman)
                            {
                                ScreenManager.colMan.audioManager.soundBank.PlayCue("RaceLap");
                            }
                        }
                    }
                    else if (ScreenManager.colMan.options.GameType == GameType.Drag)
                    {
                        // Drag races finish on the first return to marker 0.
                        lapCount++;
                        LapTimes.Add(new TimeSpan(0, 0, 0, 0, (int)(lapTime * 1000)));
                        BuildPrevLapTimeStrings();
                        lapTime = 0f;
                        FinishRace();
                    }
                    else if (ScreenManager.colMan.options.GameType == GameType.TimeTrial)
                    {
                        // The first crossing only starts the trial and activates the stored ghost.
                        // Later human crossings record the lap, keep the best in slot 0, and save
                        // the ghost when it beats the stored best.
                        if ((timeTrialStarted) && (controlType.IsHuman))
                        {
                            TimeSpan thisLap = new TimeSpan(0, 0, 0, 0, (int)(lapTime * 1000));
                            if (LapTimes.Count == 0)
                            {
                                LapTimes.Add(thisLap);
                                LapTimes.Add(thisLap);
                            }
                            else
                            {
                                if (LapTimes[0] > thisLap)
                                {
                                    LapTimes[0] = thisLap;
                                }
                            }
                            LapTimes[1] = thisLap;
                            BuildPrevLapTimeStrings();
                            GhostData data = ScreenManager.colMan.trackGhost.data;
                            GhostData.LapTime = thisLap;
                            if (data.LapTime > thisLap)
                            {
                                SetHint(ControlHint.NewRecord);
                                data.SetNewBestLapData(GhostData);
                                GhostData.SaveGhost(ScreenManager.colMan.options.Class.ToString(), ScreenManager.colMan.options.CurrentLevel.FilePrefix, GhostData, false);
                            }
                            LastLapGhostData.SetNewBestLapData(GhostData);
                            GhostData.LapData.Clear();
                        }
                        else
                        {
                            timeTrialStarted = true;
                            if (ScreenManager.colMan.trackGhost.data.LapData.Count > 0)
                            {
                                ScreenManager.colMan.trackGhost.data.IsActive = true;
                            }
                        }
                        // Every crossing restarts recording for both this car's ghost and the
                        // track ghost.
                        GhostData.StartLap();
                        ScreenManager.colMan.trackGhost.data.StartLap();
                        lapTime = 0f;
                    }
                }
                nextLapMarker = nextMarker;
                lapMarkerCount = itemNumber;
            }
        }

        /// <summary>
        /// Finishes once. Later calls return because state is already past Race. The place is the
        /// number of cars already finished before this one is marked. For example, two earlier
        /// finishers make this car's lapPosition 2, which is third place.
        /// </summary>
        private void FinishRace()
        {
            if (state > GameState.Race)
            {
                return;
            }
            if (controlType.IsHuman && !ScreenManager.colMan.players.FirstHumanIn)
            {
                ScreenManager.colMan.audioManager.StopTrackMusic();
                ScreenManager.colMan.audioManager.soundBank.PlayCue("RaceFinish");
                ScreenManager.colMan.players.FirstHumanIn = true;
            }
            lapPosition = ScreenManager.colMan.players.InGamePlayers.Count(p => p.state == GameState.Finished);
            SetHint(ControlHint.Finished);
            if (controlType == ControlType.XBox)
            {
                lowFreqRumble = 0;
                hiFreqRumble = 0;
                GamePad.SetVibration(inputIndex, lowFreqRumble, hiFreqRumble);
            }
            state = GameState.Finished;
            engineSound.Pause();
            if (skidSound.IsPlaying)
            {
                skidSound.Pause();
            }
        }
        /// <summary>
        /// Formats lap times as minutes:seconds:milliseconds. Race labels are lap numbers, so 65.25
        /// seconds on lap 1 gives "1-01:05:250". Time trial labels are B for the best lap and P for
        /// the latest lap. The hours part is not shown.
        /// </summary>
        private void BuildPrevLapTimeStrings()
        {
            LapTimeStrings.Clear();
            int counter = 1;
            if (ScreenManager.colMan.options.GameType == GameType.Race)
            {
                foreach (TimeSpan t in LapTimes)
                {
                    LapTimeStrings.Add(string.Format("{0}-{1:00}:{2:00}:{3:000}", new object[]
					{
						counter,
						t.Minutes,
						t.Seconds,
						t.Milliseconds
					}));
                    counter++;
                }
                return;
            }
            if (ScreenManager.colMan.options.GameType == GameType.TimeTrial)
            {
                foreach (TimeSpan t in LapTimes)
                {
                    LapTimeStrings.Add(string.Format("{0}-{1:00}:{2:00}:{3:000}", new object[]
					{
						(counter == 1) ? "B" : "P",
						t.Minutes,
						t.Seconds,
						t.Milliseconds
					}));
                    counter++;
                }
            }
        }
        private void DoItemPickup()
        {
        }

        /// <summary>
        /// Clears the used flags so items are ready for the next race, then silences the car.
        /// </summary>
        internal void EndRace()
        {
            state = GameState.PostRace;
            foreach (PlayerItem item in items)
            {
                item.used = false;
            }

            PauseSoundAndVibration();
        }
        public void PauseSoundAndVibration()
        {
            PauseSounds();
            lowFreqRumble = 0f;
            hiFreqRumble = 0f;
            if (controlType == ControlType.XBox)
            {
                GamePad.SetVibration(inputIndex, lowFreqRumble, hiFreqRumble);
            }
        }
        /// <summary>
        /// Only the first call sets the car to Finished and works out its place. Rumble is zeroed
        /// on every call.
        /// </summary>
        public void FinishBattle()
        {
            if (state != GameState.Finished)
            {
                state = GameState.Finished;
                CalBattleResult();
            }
            if (controlType == ControlType.XBox)
            {
                lowFreqRumble = 0;
                hiFreqRumble = 0;
                GamePad.SetVibration(inputIndex, lowFreqRumble, hiFreqRumble);
            }
        }
        /// <summary>
        /// Sets a battle place once, while lapPosition still holds the 7 from StartRace. The place
        /// is the number of party humans not finished. For example, with this car already Finished
        /// and two rivals left, the place is 2. A car hit more than once is hidden.
        /// </summary>
        public void CalBattleResult()
        {
            if (lapPosition == 7)
            {
                lapPosition = ScreenManager.colMan.players.InPartyHumanPlayers.Count(p => p.state != GameState.Finished);
                if (movement.carDet.hitCount > 1)
                {
                    IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Pauses the engine and skid cues only if they are playing.
        /// </summary>
        public void PauseSounds()
        {
            if (engineSound.IsPlaying)
            {
                engineSound.Pause();
            }
            if (skidSound.IsPlaying)
            {
                skidSound.Pause();
            }
        }

        /// <summary>
        /// Only the engine is resumed. The skid cue stays paused.
        /// </summary>
        internal void ResumeSounds()
        {
            if (engineSound.IsPaused)
            {
                engineSound.Resume();
            }
        }

        public void SetMessage(string newMessage)
        {
            message = newMessage;
            messageTimer = 0f;
        }

        /// <summary>
        /// Hints are ignored once the car is past the Race state. A None hint only restarts the
        /// timer. Once the Eject hint is displayed, it blocks every other hint from replacing it.
        /// </summary>
        public void SetHint(ControlHint h)
        {
            if (state > GameState.Race)
            {
                return;
            }
            if ((h != ControlHint.None) && (DisplayHint != ControlHint.Eject))
            {
                DisplayHint = h;
                ControlHint = h;
            }
            hintTimer = 0f;
        }

        /// <summary>
        /// Ghost cars and invisible cars never leave the line. Other cars leave it and restart
        /// their off-track timer.
        /// </summary>
        public void BreakBestLineSnap()
        {
            if (IsVisible)
            {
                if (controlType != ControlType.Ghost)
                {
                    onTrack = false;
                    offTrackTime = 0f;
                }
            }
        }

        /// <summary>
        /// Rejoining the line resumes ghost playback from the packet last tracked in AIIndex, with
        /// the timer at zero.
        /// </summary>
        internal void SnapToBestLine()
        {
            if (!onTrack)
            {
                onTrack = true;
                onTrackIndex = AIIndex;
                onTrackTime = 0f;
            }
        }

        /// <summary>
        /// Gravity always adds to velZ. Pods and AI cars test the ground under their centre, and
        /// human cars test under their wheels. Landing snaps z to 0 and plays a bump when the last
        /// frame was airborne. Off the track, the car starts falling once below -0.1, and killFell
        /// respawns it below -10.
        /// </summary>
        protected override void DoGravity(float deltaTime)
        {
            velZ += CollectionManager.gravity * deltaTime;
            bool isOnGround = true;
            if (IsPodded || !controlType.IsHuman)
            {
                isOnGround = ScreenManager.colMan.backGround.IsOnTrack(position);
            }
            else
            {
                isOnGround = !(!ScreenManager.colMan.backGround.IsOnTrack(wheels.BackLOldPos) && !ScreenManager.colMan.backGround.IsOnTrack(wheels.BackROldPos) && !ScreenManager.colMan.backGround.IsOnTrack(wheels.frontLOldPos)) || ScreenManager.colMan.backGround.IsOnTrack(wheels.frontROldPos);
            }
            if (isOnGround)
            {
                if (!IsFalling && z <= 0f)
                {
                    z = 0f;
                    velZ = 0f;
                    if (oldPos.Z > 0f)
                    {
                        PlaySound3D(SoundCue.Bump);
                    }
                }
            }
            else if (z < -0.1f)
            {
                if (!IsFalling)
                {
                    ScreenManager.colMan.audioManager.Play3DCue(SoundCue.FallOut2, this);
                }
                IsFalling = true;
            }
            if (IsFalling && z < -10f)
            {
                killFell();
            }
        }
    }
}
