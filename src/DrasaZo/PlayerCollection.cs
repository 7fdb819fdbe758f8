/*
 * Manages a fixed pool of player cars. At load it builds each slot's wheels, head and looping
 * sounds. Whenever party membership changes it regroups the slots into in-game, in-party and human
 * arrays. SetInGamePlayers must run after any change to inGame, inParty or controlType, because
 * Start, Update, CalculateRaceResult, FindClosest and the draw methods read the arrays it builds.
 * During a race, Update re-sorts InGamePlayers and writes lapPosition; CalculateRaceResult then
 * turns those positions into points, awards and party-score entries. All cross-collection state is
 * reached through GameStateManagement.ScreenManager.colMan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;
using System.IO.Compression;

using System.Xml.Serialization;

namespace DrasaZo
{
    public class PlayerCollection : ModelCollection
    {
        /// <summary>
        /// Number of car models. BuildSubTypeArrays and DrawCars group players by carIndex against
        /// the base type count.
        /// </summary>
        public const int cars = 3;
        /// <summary>
        /// One splash texture is loaded per head index. galdalorNames, galdalorColours and
        /// galdalorAIParams each hold nine entries and are indexed by headIndex, so a head index
        /// must stay below this value.
        /// </summary>
        public const int heads = 9;
        public const int colours = 8;
        public const int colourAngle = 45;
        /// <summary>
        /// Pool size given to the base constructor and used to size poddedPlayers. FillParty and
        /// EmptyParty visit exactly this many slots.
        /// </summary>
        public const int MaxPlayers = 8;

        public int fighterCount;

        public Texture2D testDot;

        public Fighter[] fighters;

        /// <summary>
        /// Filled by BuildSubTypeArrays. Only the first poddedPlayerCount entries are current;
        /// later entries can hold players from an earlier build.
        /// </summary>
        public PlayerObject[] poddedPlayers;
        public int poddedPlayerCount;

        /// <summary>
        /// In-game humans whose headIndex is past the loaded head types, rebuilt by
        /// SetInGamePlayers and drawn by DrawAvatars. It stays null until SetInGamePlayers has run
        /// once.
        /// </summary>
        public PlayerObject[] avatarPlayers;
        public Matrix avatarHeadBase;
        /// <summary>
        /// Stays null until InitialiseBones runs. DrawAvatars uses the null check to initialise it
        /// lazily and reads only its Expression.
        /// </summary>
        public AvatarAnimation avatarAnimation = null;
        public CustomAvatarAnimationPlayer AvatarPodAnimation;
        public Matrix AvatarPodHeadPos;
        public CustomAvatarAnimationPlayer AvatarCarAnimation;
        public Matrix AvatarCarHeadPos;

        /// <summary>
        /// Set to true by StartEngines after every in-game player has started its engine; nothing
        /// in this class clears it.
        /// </summary>
        public bool EnginesStarted = false;
        public bool FirstHumanIn = false;

        public Texture2D[] splashTexs;

        public static Matrix GaldalorMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f));
        /// <summary>
        /// Rotates 90 degrees about X, then 180 degrees about Z, then shifts 0.05 down Y. In XNA
        /// the left-hand matrix applies first, so the shift happens after both rotations.
        /// </summary>
        public static Matrix AvatarBalloonMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(180.0f)) * Matrix.CreateTranslation(0, -0.05f, 0);

        /// <summary>
        /// Receives the bone transforms copied in InitialiseBones. Entry 19 is copied on into
        /// avatarHeadBase.
        /// </summary>
        private Matrix[] avatarBones = new Matrix[71];

        /// <summary>
        /// The ninth name is paired with Color.White in galdalorColours. SetInGamePlayers skips
        /// White, so a player at head index 8 keeps its own Colour instead of a head colour.
        /// </summary>
        public string[] galdalorNames = new string[] { "Baha Barry", "Peaches", "Helmut", "BrownBot", "Berrill", "Skid Vicious", "The Captain", "Da Chimp", "Avatar" };
        public Color[] galdalorColours = new Color[] { new Color(223, 148, 31), new Color(202, 123, 180), Color.Gray, new Color(138, 78, 0), new Color(133, 73, 142), new Color(116, 145, 153), new Color(37, 62, 161), new Color(222, 180, 39), Color.White};
        /// <summary>
        /// All nine entries use the same parameters, so the head choice does not change these AI
        /// values.
        /// </summary>
        public PlayerAIParams[] galdalorAIParams = new PlayerAIParams[] {
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f),
            new PlayerAIParams(150, 5, 250, 0.5f)
        };

        /// <summary>
        /// Starts as an empty array, not null, so InGameCount, Update and FindClosest work before
        /// SetInGamePlayers first runs.
        /// </summary>
        public PlayerObject[] InGamePlayers = new PlayerObject[0];
        public PlayerObject[] InPartyPlayers = new PlayerObject[0];
        public PlayerObject[] InPartyHumanPlayers = new PlayerObject[0];

        /// <summary>
        /// Holds the pNumber of the player carrying the truffle, or -1 when nobody carries it.
        /// Start resets it. Draw uses it as an index into objects, while CalculateRaceResult
        /// compares it with pNumber, so the two must agree.
        /// </summary>
        public int PlayerWithTruffle = -1;
        /// <summary>
        /// Grows by deltaTime in every non-time-trial Update; this class never resets it.
        /// </summary>
        public float TrufflePassTickCount = 0;

        /// <summary>
        /// Passed to floors.GetNextLapMarker at the start of each Start call.
        /// </summary>
        public int lastStartPos = 0;

        /// <summary>
        /// The base receives MaxPlayers as its object count, so the pool is sized by that constant.
        /// </summary>
        public PlayerCollection(GraphicsDevice device, string textureName, int maxObjects, CollectionManager colMan)
            : base(device, textureName, MaxPlayers, "PerPixelToon", cars, colMan)
        {
            // Keeps inactive players in the collection, so slot indices stay stable and can double
            // as player numbers.
            clearInactive = false;
            splashTexs = new Texture2D[heads];
            poddedPlayers = new PlayerObject[MaxPlayers];

        }

        public int InGameCount
        {
            get
            {
                return InGamePlayers.Length;
            }
        }

        /// <summary>
        /// base.LoadContent must run first because the loop fills objects, which the base class
        /// provides. Every slot gets a PlayerObject plus a wheel and a head registered in other
        /// collections, so later code can index objects up to maxObjects without null checks.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            for (int i = 0; i < heads; ++i)
            {
                splashTexs[i] = content.Load<Texture2D>("Content\\Fighters\\" + i + "Splash");
            }
            for (int i = 0; i < maxObjects; ++i)
            {
                // The last argument is the slot index, so slot i is built with i.
                objects[i] = new PlayerObject(new Vector2(0.1f, 0.1f), GetBones(0), i);
                objects[i].maxLife = 3;
                objects[i].active = false;
                PlayerObject newPlayer = objects[i] as PlayerObject;

                // The wheel collection's New appends, so the wheel just made is taken from
                // position count - 1. The head below is taken the same way.
                GameStateManagement.ScreenManager.colMan.wheels.New(newPlayer.size, 0.66f, -0.68f, 0.45f, 0.2f, newPlayer);
                newPlayer.wheels = GameStateManagement.ScreenManager.colMan.wheels.objects[GameStateManagement.ScreenManager.colMan.wheels.count - 1] as WheelObject;
                PlayerHeads galdalorHeads = GameStateManagement.ScreenManager.colMan.heads;
                galdalorHeads.New();
                newPlayer.head = galdalorHeads.objects[galdalorHeads.count - 1] as ModelObject;
                newPlayer.engineSound = GameStateManagement.ScreenManager.colMan.audioManager.soundBank.GetCue("PlayerEngine");
                newPlayer.skidSound = GameStateManagement.ScreenManager.colMan.audioManager.soundBank.GetCue("SkidRepeat");
                // The engine cue is registered as a looping 3D sound for every slot, with the
                // player as its emitter.
                GameStateManagement.ScreenManager.colMan.audioManager.loopingCues.Add(new LoopingCue3D() { Cue = newPlayer.engineSound, Emitter = newPlayer });
                // Only slots 0 to 3 get a looping skid cue; skidSound is still fetched for the
                // higher slots but is not added to loopingCues.
                if (i < 4)
                {
                    GameStateManagement.ScreenManager.colMan.audioManager.loopingCues.Add(new LoopingCue3D() { Cue = newPlayer.skidSound, Emitter = newPlayer });
                }
            }

            CustomAvatarAnimationData aniData = content.Load<CustomAvatarAnimationData>("Content\\Fighters\\PodAvatar");

            // Each animation player is stepped once by 100 ms. DrawAvatars reads BoneTransforms
            // directly, and this class does not step these players again, so this single step sets
            // the pose every avatar is drawn with.
            AvatarPodAnimation = new CustomAvatarAnimationPlayer(aniData.Name, aniData.Length, aniData.Keyframes, aniData.ExpressionKeyframes);
            AvatarPodAnimation.Update(TimeSpan.FromMilliseconds(100), false);
            aniData = content.Load<CustomAvatarAnimationData>("Content\\Fighters\\CarAvatar");
            AvatarCarAnimation = new CustomAvatarAnimationPlayer(aniData.Name, aniData.Length, aniData.Keyframes, aniData.ExpressionKeyframes);
            AvatarCarAnimation.Update(TimeSpan.FromMilliseconds(100), false);
        }

        

        /// <summary>
        /// Rebuilds the player arrays from the per-slot flags. Every slot is visited, active or
        /// not, because those flags, not active, decide membership. In-game slots are switched on
        /// and healed; the rest are hidden along with their wheels and heads. The sub-type arrays
        /// are then rebuilt so drawing matches the new membership.
        /// </summary>
        public void SetInGamePlayers()
        {
            List<PlayerObject> inGameList = new List<PlayerObject>();
            List<PlayerObject> humanList = new List<PlayerObject>();
            List<PlayerObject> inPartyList = new List<PlayerObject>();
            List<PlayerObject> inPartyHumanList = new List<PlayerObject>();
            foreach (PlayerObject player in objects)
            {
                // Infection is cleared on every slot, so each Infection round starts with nobody
                // infected.
                player.IsInfected = false;

                if (galdalorColours[player.headIndex] != Color.White)
                {
                    player.Colour = galdalorColours[player.headIndex];
                }

                if (player.inGame)
                {
                    inGameList.Add(player);
                    player.wheels.IsVisible = true;
                    player.active = true;
                    // A head index past the loaded head types means an avatar takes the place of a
                    // Galdalor head. That is why humans in this state are gathered into
                    // avatarPlayers.
                    if (player.headIndex < GameStateManagement.ScreenManager.colMan.heads.typeCount)
                    {
                        player.head.active = true;
                        player.head.subType = player.headIndex;
                        player.head.maskColour = player.maskColour;
                        player.head.isMasked = true;
                    }
                    else
                    {
                        // Avatar players hide their Galdalor head; DrawAvatars draws the avatar in
                        // its place.
                        player.head.subType = 0;
                        player.head.active = false;
                    }
                    player.Heal();
                }
                else
                {
                    player.wheels.IsVisible = false;
                    player.active = false;
                    player.head.active = false;
                }
                if (player.inParty)
                {
                    inPartyList.Add(player);
                }
                // InPartyHumanPlayers holds humans that are in game; it does not check inParty.
                // Its length sets how many split-screen viewports the draw loops cover.
                if (player.inGame && player.controlType.IsHuman)
                {
                    inPartyHumanList.Add(player);
                    player.cameraListener.Position = new Vector3(0, 1000, 0);
                    // A new listener is added to the audio manager for each in-game human on every
                    // call; this method does not clear the list first.
                    GameStateManagement.ScreenManager.colMan.audioManager.listeners.Add(new GaldalorListener(player.cameraListener));
                    if (!(player.headIndex < GameStateManagement.ScreenManager.colMan.heads.typeCount))
                    {
                        humanList.Add(player);
                    }
                }
                // CPU names are rebuilt from the head each call, so a CPU at head 2 becomes
                // "CPU-Helmut". A human is renamed only while still named "Player", the value
                // EmptyParty sets, so a name chosen later survives.
                if (!player.controlType.IsHuman)
                {
                    player.Name = "CPU-" + this.galdalorNames[player.headIndex];
                }
                else if (player.Name == "Player")
                {
                    player.Name = this.galdalorNames[player.headIndex];
                }
            }
            this.InGamePlayers = inGameList.ToArray();
            this.InPartyPlayers = inPartyList.ToArray();
            this.InPartyHumanPlayers = inPartyHumanList.ToArray();
            GameStateManagement.ScreenManager.colMan.heads.BuildSubTypeArrays();
            GameStateManagement.ScreenManager.colMan.players.BuildSubTypeArrays();
            this.avatarPlayers = humanList.ToArray();
        }

        public Texture2D GetText()
        {
            return base.texture;
        }

        /// <summary>
        /// The guard keeps the pool from overflowing. The bool argument is true only when that
        /// slot's score is zero. SetInput targets count - 1 because base.New increments count: with
        /// count 2, slot 2 is created, count becomes 3, and SetInput(2) sets its control.
        /// </summary>
        public void New(float x, float y, float z, ControlType controlType)
        {
            if (count < this.maxObjects)
            {
                base.New(x, y, z, (objects[count] as PlayerObject).score == 0);
                SetInput(count - 1, controlType);
            }
        }

        /// <summary>
        /// Places every in-game player on the grid and starts its race, then sets each human's shop
        /// state for the mode. Players are ordered by last race position, so the previous winner
        /// (position 0) takes startPositions[0], and so on.
        /// </summary>
        public void Start()
        {
            int i = 0;
            PlayerWithTruffle = -1;

            PlayerObject[] startOrder = null;
           
            // OrderBy is stable, so players with equal LastRacePosition keep their InGamePlayers
            // order on the grid.
            startOrder = InGamePlayers.OrderBy(p => p.stats.LastRacePosition).ToArray();

            int lastMarker = GameStateManagement.ScreenManager.colMan.floors.GetNextLapMarker(lastStartPos);
            foreach (PlayerObject player in startOrder)
            {
                if (player.inGame)
                {
                    if (GameStateManagement.ScreenManager.colMan.options.GameType != GameType.TimeTrial)
                    {
                        // If there are more racers than start positions, the extra racers are
                        // placed at (100, 100, 0). The counter i grows only for players in game.
                        if (GameStateManagement.ScreenManager.colMan.floors.startPositions.Count > i)
                        {
                            FloorsObject startPos = GameStateManagement.ScreenManager.colMan.floors.startPositions[i];
                            player.SetPosition(startPos.position);
                            player.lapMarkerCount = 0;
                            player.body.rotation = startPos.body.rotation;
                            if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Battle)
                            {
                                // In Battle mode each player faces the point (100, 100). FindAngle
                                // returns degrees, which are converted to radians for the body.
                                player.body.rotation = MathHelper.ToRadians(PooMath.FindAngle(new Vector2(player.body.position.X, player.body.position.Y) , new Vector2(100, 100)));
                            }
                        }
                        else
                        {
                            player.SetPosition(new Vector3(100, 100, 0));
                        }
                    }
                    else
                    {
                        // In time trial a human, or any racer when the ghost has no lap data,
                        // starts on the last start position with lapMarkerCount one below the
                        // track's marker total. Otherwise it starts at the ghost's first recorded
                        // position.
                        if (player.controlType.IsHuman || GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData.Count == 0)
                        {
                            if (GameStateManagement.ScreenManager.colMan.floors.startPositions.Count > i)
                            {

                                FloorsObject startPos = GameStateManagement.ScreenManager.colMan.floors.startPositions.Last();
                                player.SetPosition(startPos.position);
                                player.body.rotation = startPos.body.rotation;
                                player.lapMarkerCount = GameStateManagement.ScreenManager.colMan.floors.lapMarkerCount - 1;
                            }
                            else
                            {
                                player.SetPosition(new Vector3(100, 100, 0));
                            }
                           
                        }
                        else
                        {
                            player.SetPosition(GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData[0].Position);
                        }
                    }

                    player.StartRace();
                    i++;
                }
            }

            // In Battle and Race modes, humans either enter the shop already fully shown
            // (transition 1) or, with the shop disabled, are taken out of it and lose their items.
            // Other modes leave shop state alone.
            if (GameStateManagement.ScreenManager.colMan.options.ShopEnabled)
            {
                if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Battle || GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Race)
                {
                    foreach (var player in InPartyHumanPlayers)
                    {
                        player.inShop = true;
                        player.shopTransition = 1.0f;
                    }
                }
            }
            else
            {
                if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Battle || GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Race)
                {
                    foreach (var player in InPartyHumanPlayers)
                    {
                        player.inShop = false;
                        player.shopTransition = 0.0f;
                        player.ClearItems();
                    }
                }
            }

        }

        public void StartEngines()
        {
            foreach (PlayerObject player in InGamePlayers)
            {
                player.StartEngines();
            }
            EnginesStarted = true;
        }

        /// <summary>
        /// Scores the round that just ended, adds its label to the results table, increments the
        /// party round count, and queues one animated score line per party player. Infection rounds
        /// score escape and infection only. Other modes score finishing order, and Race and Battle
        /// then add extra awards.
        /// </summary>
        public void CalculateRaceResult()
        {
            if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Infection)
            {
                var escaped = InGamePlayers.Where(p => !p.IsInfected);
                // If nobody escaped, the player holding control gets the Infector award and one
                // point. Otherwise every uninfected player gets the Escapee award and one point
                // each.
                if (escaped.Count() == 0)
                {
                    GameStateManagement.ScreenManager.colMan.resultsTable.AddAward(GameStateManagement.ScreenManager.colMan.options.PlayerWithControl, PlayerAwardType.Infector);
                    GameStateManagement.ScreenManager.colMan.options.PlayerWithControl.stats.awardString += "Master Infector,";
                    GameStateManagement.ScreenManager.colMan.options.PlayerWithControl.stats.racePoints += 1;
                }
                else
                {
                    foreach (var escapee in escaped)
                    {
                        GameStateManagement.ScreenManager.colMan.resultsTable.AddAward(escapee, PlayerAwardType.Escapee);

                        escapee.stats.awardString += "Escaped,";
                        escapee.stats.racePoints += 1;
                    }
                }



                GameStateManagement.ScreenManager.colMan.options.FinishInfection();

            }
            else
            {
                // lapPosition 8 marks a player as out. Sorting ascending puts such players after
                // the valid positions (0 to 7), and the loop then packs the rest into 0, 1, 2 and
                // so on, leaving the 8s alone.
                PlayerObject[] playersOrdered = InGamePlayers.OrderBy(p => p.lapPosition).ToArray();

                int pos = 0;



                foreach (PlayerObject player in playersOrdered)
                {
                    if (player.lapPosition != 8)
                    {
                        player.lapPosition = pos;
                        player.stats.LastRacePosition = pos;
                    }
                    else
                    {
                        player.stats.LastRacePosition = 8;
                    }

                    // Award totals from earlier in the round are added to galdalorMeter before
                    // this call's Battle awards, which add to awardTotal further down.
                    player.galdalorMeter += player.stats.awardTotal;
                    pos++;
                }

                int i = 0;

                foreach (PlayerObject player in playersOrdered)
                {

                    // Only the first three in order score: positions 0, 1 and 2 give 3, 2 and 1
                    // points. A racer marked 8 is out and scores nothing, even in the first three.
                    if (i < 3 && player.lapPosition != 8)
                    {
                        // Points are assigned, not added, for the top three. Because lapPosition
                        // was just renumbered, this equals 3 - i. For example, raw positions 2, 5
                        // and 8 become 0, 1 and 8, giving 3 points, 2 points and an untouched
                        // value.
                        player.stats.racePoints = 3 - player.lapPosition;
                    }
                    i++;
                    // Counts floors and enemies that can be coloured and whose target mask colour
                    // equals this player's mask colour. The Race Colourist award uses this count.
                    player.stats.totalColours = GameStateManagement.ScreenManager.colMan.floors.objects.OfType<FloorsObject>().Count(f => f.IsColourable && f.targetMaskColour == player.maskColour) + GameStateManagement.ScreenManager.colMan.enemies.objects.OfType<EnemyObject>().Count(f => f.IsColourable && f.targetMaskColour == player.maskColour);
                }

                PlayerObject lastPlace = playersOrdered.Last();
                GameStateManagement.ScreenManager.colMan.resultsTable.Last = lastPlace;

            }

            switch (GameStateManagement.ScreenManager.colMan.options.GameType)
            {
                case GameType.Race:
                    foreach (PlayerObject player in InGamePlayers)
                    {
                        if (PlayerWithTruffle == player.pNumber)
                        {
                            GameStateManagement.ScreenManager.colMan.resultsTable.AddAward(player, PlayerAwardType.TruffleHunter);
                            player.stats.awardString += "Truffle, ";
                            player.stats.racePoints += 1;

                        }
                    }

                    // OrderByDescending is stable, so on a tie the earliest player in
                    // InGamePlayers wins. The award needs at least one coloured object.
                    PlayerObject topColourist = InGamePlayers.OrderByDescending(p => p.stats.totalColours).First();

                    if (topColourist.stats.totalColours > 0)
                    {
                        GameStateManagement.ScreenManager.colMan.resultsTable.Colourist = topColourist;

                        topColourist.stats.awardString += "Colourist,";
                        topColourist.stats.racePoints += 1;
                    }

                    PlayerObject topAgro = InGamePlayers.OrderByDescending(p => p.stats.ShotsFired).First();

                    // Agro needs more than six shots. With the most shots at 6 nobody gets it; at
                    // 7 the leader does.
                    if (topAgro.stats.ShotsFired > 6)
                    {
                        GameStateManagement.ScreenManager.colMan.resultsTable.AddAward(topAgro, PlayerAwardType.Agro);
                        topAgro.stats.awardString += "Agro,";
                        topAgro.stats.racePoints += 1;
                    }


                    break;
                case GameType.Battle:
                    // In Battle both awards add to awardTotal, not racePoints. Journeyman goes to
                    // the longest RaceDistance with no minimum, so it is given in every Battle
                    // result.
                    PlayerObject topAgro2 = InGamePlayers.OrderByDescending(p => p.stats.ShotsFired).First();
                    if (topAgro2.stats.ShotsFired > 6)
                    {
                        GameStateManagement.ScreenManager.colMan.resultsTable.AddAward(topAgro2, PlayerAwardType.Agro);
                        topAgro2.stats.awardString += "Agro,";
                        topAgro2.stats.awardTotal += 1;
                    }

                    PlayerObject topJourneyman = InGamePlayers.OrderByDescending(p => p.stats.RaceDistance).First();

                    topJourneyman.stats.awardString += "Journeyman,";
                    topJourneyman.stats.awardTotal += 1;

                    break;
            }

            // Any mode without a case below, such as TimeTrial, is logged as "Err". Race rounds
            // are labelled "Race" in party play and "Cup " otherwise.
            string raceType = "Err";

            switch (GameStateManagement.ScreenManager.colMan.options.GameType)
            {
                case GameType.Race:
                    raceType = (GameStateManagement.ScreenManager.colMan.options.GameLoopType == GameLoopType.Party ? "Race" : "Cup ");
                    break;
                case GameType.Battle:
                    raceType = ("Batt ");
                    break;
                case GameType.Drag:
                    raceType = ("Drag ");
                    break;
                case GameType.Infection:
                    raceType = ("Infct");
                    break;
            }

            GameStateManagement.ScreenManager.colMan.resultsTable.roundTypes.Add(raceType);
            GameStateManagement.ScreenManager.colMan.options.PartyRoundCount++;
            int j = 0;
            // Columns are ordered by party total, highest first, and centred on the screen. Column
            // j sits at width/2 - listWidth*n/2 + halfListWidth + listWidth*j, so with n = 2,
            // columns fall at centre - listWidth + halfListWidth and centre + halfListWidth.
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InPartyPlayers.OrderByDescending(p => p.PartyPoints.Total))
            {

                player.stats.awardString = player.stats.awardString.TrimEnd(',');

                int xPos = GameStateManagement.ScreenManager.colMan.device.Viewport.Width / 2 - ((PartyPoints.listWidth * GameStateManagement.ScreenManager.colMan.players.InPartyPlayers.Length) / 2) + PartyPoints.halfListWidth + PartyPoints.listWidth * j;
                int points = player.stats.racePoints;
                // ScoreDisplay.positions is indexed by LastRacePosition, which can be 8 for
                // players who were out, so it needs at least nine entries. " (+n)" is added only
                // when points are positive.
                string scoreString = ScoreDisplay.positions[player.stats.LastRacePosition] + (player.stats.racePoints > 0 ? " (+" + (points) + ")" : "");
                // The entry starts at y 1000 and moves to its target row. PartyPoints.Count is
                // read before Add, so a player's first entry lands at row 1, listItemHeight below
                // the vertically centred list top.
                player.PartyPoints.Add(new PartyPoints() { Text = scoreString, Points = points, Pos = new Vector2(xPos, 1000) , TargetPos = new Vector2(xPos - (GameStateManagement.ScreenManager.FontSmall.MeasureString(scoreString).X / 2), (GameStateManagement.ScreenManager.colMan.device.Viewport.Height - PartyPoints.listHeight)/ 2 + PartyPoints.listItemHeight*(1+ player.PartyPoints.Count))});
                j++;
            }

        }

        /// <summary>
        /// Returns true when no slot is active. A pool with no objects also returns true.
        /// </summary>
        public bool AllDead()
        {
            bool anyActive = false;
            foreach (BaseObject p in objects)
            {
                anyActive = anyActive || p.active;
            }

            return (!anyActive);

        }

        /// <summary>
        /// Only amount and playerNumber affect the result. A negative player number means no
        /// scoring player and is skipped.
        /// </summary>
        public void AddScore(float x, float y, int amount, int playerNumber)
        {
            if (playerNumber > -1)
            {
                PlayerObject player = objects[playerNumber] as PlayerObject;
                player.score += amount;
            }
        }

        public void AddScore(float x, float y, ref CollectionManager colMan, int amount, int playerNumber)
        {
            if (playerNumber > -1)
            {
                PlayerObject player = objects[playerNumber] as PlayerObject;
                player.score += amount;
            }
        }

        public void AddScore(float x, float y, ref CollectionManager colMan, int amount, int player, string prefix)
        {
            if (player > -1)
            {
                PlayerObject item = objects[player] as PlayerObject;
                item.score += amount;
            }
        }

        /// <summary>
        /// Rebuilds, for each car type, the in-game players drawn with that model, leaving podded
        /// players out, then collects podded in-game players separately. For example, carIndex
        /// values 0, 2, 0 (all in game, none podded) give subTypeCounts 2, 0, 1. Counts are reset
        /// before refilling, so entries past the count are stale.
        /// </summary>
        public override void BuildSubTypeArrays()
        {
            for (int i = 0; i < this.typeCount; i++)
            {
                subTypeCounts[i] = 0;
                for (int b = 0; b < count; b++)
                {
                    PlayerObject player = (objects[b] as PlayerObject);
                    
                    if ((player).inGame && !player.IsPodded && player.carIndex == i)
                    {
                        subTypes[i][subTypeCounts[i]] = objects[b] as ModelObject;
                        subTypeCounts[i]++;
                    }
                }
            }

            poddedPlayerCount = 0;
            for (int b = 0; b < count; b++)
            {
                PlayerObject player = objects[b] as PlayerObject;
                if (player.inGame && player.IsPodded)
                {
                    poddedPlayers[poddedPlayerCount] = objects[b] as PlayerObject;
                    poddedPlayerCount++;
                }
            }

        }

        public void SetInput(int player, ControlType controlType)
        {
            (objects[player] as PlayerObject).controlType = controlType;
        }

        /// <summary>
        /// Order of drawing: wheels, cars, heads, avatars, then the truffle on its holder. The
        /// truffle uses the collectibles model at half scale, moved by the holder's matrix and then
        /// 1.2 units along Z.
        /// </summary>
        public override void Draw()
        {
            GameStateManagement.ScreenManager.colMan.wheels.Draw();
            DrawCars();
           
            GameStateManagement.ScreenManager.colMan.heads.Draw();

            DrawAvatars();
            if (PlayerWithTruffle > -1)
            {
                PlayerObject p = objects[PlayerWithTruffle] as PlayerObject;
                var acts = GameStateManagement.ScreenManager.colMan.collectibles;
                acts.DrawModel(device, Matrix.CreateScale(0.5f) * p.galdalorMatrix * Matrix.CreateTranslation(new Vector3(0,0, 1.2f)), 0, 1, new Vector4(Vector3.One, 1.0f), false, 1.0f);
            }
        }

        /// <summary>
        /// Each visible avatar is drawn once per human viewport. Podded avatars use the pod pose
        /// and others the car pose, both with the standing preset's expression. Bones are
        /// initialised lazily on the first avatar so the preset animation exists before Expression
        /// is read.
        /// </summary>
        private void DrawAvatars()
        {
            foreach (PlayerObject target in avatarPlayers)
            {
                if (avatarAnimation == null)
                {
                    InitialiseBones();
                }
                if (target.DoDraw)
                {
                    for (int playerIndex = 0; playerIndex < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; playerIndex++)
                    {
                        device.Viewport = GameStateManagement.ScreenManager.colMan.viewPorts[playerIndex];
                        target.Avatar.View = GameStateManagement.ScreenManager.colMan.views[playerIndex];
                        target.Avatar.Projection = GameStateManagement.ScreenManager.colMan.activeProj;
                        if (target.IsPodded)
                        {
                            target.Avatar.Draw(AvatarPodAnimation.BoneTransforms, avatarAnimation.Expression);
                        }
                        else
                        {
                            target.Avatar.Draw(AvatarCarAnimation.BoneTransforms, avatarAnimation.Expression);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Effect settings shared by a car type are set once per type. Per-player settings are set
        /// per car. Each mesh part's buffers are bound once, then drawn into every human viewport
        /// with that viewport's view-projection for every pass. For example, 2 humans, 1 pass and 3
        /// mesh parts give 6 draw calls per car, each counted in BatchCount.
        /// </summary>
        private void DrawCars()
        {
            for (int i = 0; i < this.typeCount; i++)
            {
                if (subTypeCounts[i] == 0)
                {
                    continue;
                }

                ToonShader effect = effects[i];

                effect.Effect.CurrentTechnique = effect.Effect.Techniques[techniques[i]];

                effect.MaxHeight = heights[i];
                effect.lightPos = GameStateManagement.ScreenManager.colMan.worldLightPosition;

                effect.AniVector = GameStateManagement.ScreenManager.colMan.aniVector;

                for (int c = 0; c < subTypeCounts[i]; c++)
                {
                    PlayerObject p = subTypes[i][c] as PlayerObject;
                    if (p.active && p.DoDraw)
                    {

                        effect.Saturation = p.saturation;
                        effect.MaskOutputColour = p.maskColour;
                        effect.IsMasked = p.isMasked;

                        effect.World = p.worldMatrix;

                        foreach (ModelMesh mesh in models[i].Meshes)
                        {
                            foreach (ModelMeshPart meshPart in mesh.MeshParts)
                            {
                                device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                                device.Indices = meshPart.IndexBuffer;
                                for (int playerIndex = 0; playerIndex < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; playerIndex++)
                                {
                                    device.Viewport = GameStateManagement.ScreenManager.colMan.viewPorts[playerIndex];
                                    effect.ViewProj = GameStateManagement.ScreenManager.colMan.viewProjs[playerIndex];
                                    for (int pass = 0; pass < effects[i].Effect.CurrentTechnique.Passes.Count; ++pass)
                                    {
                                        EffectPass effectPass = effects[i].Effect.CurrentTechnique.Passes[pass];

                                        effectPass.Apply();

                                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                                        GameStateManagement.ScreenManager.colMan.BatchCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void InitialiseBones()
        {
            // Takes bone transforms from the standing preset into avatarBones and keeps entry 19
            // as avatarHeadBase. Its Expression is what DrawAvatars uses.
            avatarAnimation = new AvatarAnimation(AvatarAnimationPreset.Stand0);
            avatarAnimation.BoneTransforms.CopyTo(avatarBones, 0);
            avatarHeadBase = avatarBones[19];
        }

        public override void DrawShadows()
        {

            for (int i = 0; i < this.typeCount; i++)
            {
                if (subTypeCounts[i] == 0)
                {
                    continue;
                }

            }
            if (poddedPlayerCount == 0)
            {
                return;
            }

            for (int i = 0; i < poddedPlayerCount; i++)
            {
                PlayerObject p = poddedPlayers[i];
                if (p.active && p.position.Z >= 0 && GameStateManagement.ScreenManager.colMan.backGround.IsOnTrack(p.position))
                {
                }
            }
        }

        /// <summary>
        /// Runs base updates first, then aims the world light. In time trial the light follows the
        /// ghost; in Race or Drag, during pre-race or racing, it follows the leader after
        /// InGamePlayers is re-sorted.
        /// </summary>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.TimeTrial)
            {
                Vector3 t = GameStateManagement.ScreenManager.colMan.trackGhost._world.Translation;
                GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(t.X, t.Y, 40, 1);
            }
            else
            {
                TrufflePassTickCount += deltaTime;

                if ((GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Race || GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Drag) && (GameStateManagement.ScreenManager.colMan.options.State == GameState.Race || GameStateManagement.ScreenManager.colMan.options.State == GameState.PreRace))
                {
                    // Sorts InGamePlayers in place, so the array order is the live standings
                    // afterwards. Array.Sort is not stable, so players the comparer rates equal
                    // may swap between frames.
                    Array.Sort(InGamePlayers, new Comparison<PlayerObject>(this.ComparePlayerPosition));

                    int total = InGamePlayers.Length;
                    // This local count hides the collection's count field. It is the number of
                    // players not marked out.
                    int count = total - InGamePlayers.Count(p => p.lapPosition == 8);
                    int finished = InGamePlayers.Count(p => p.state == GameState.Finished && p.lapPosition < 8);

                    // Finished players sort first and keep the position they finished with, so
                    // numbering resumes after them. For example, with five players, one finished
                    // and one out: count is 4 and finished is 1, so the three still racing get
                    // positions 1, 2 and 3.
                    for (int i = finished; i < count; i++)
                    {
                        if (InGamePlayers[i].state != GameState.Finished)
                        {
                            InGamePlayers[i].lapPosition = i;
                        }
                    }
                    PlayerObject first = InGamePlayers[0];

                    GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(first.position.X, first.position.Y, 40, 1);
                }
            }
        }

        public void ResetPhysics()
        {
            foreach (PlayerObject p in InGamePlayers)
            {
                p.ResetPhysics();
            }
        }

        /// <summary>
        /// Sorting order: finished players first, out players (lapPosition 8) last, and two out
        /// players equal. Otherwise more laps comes first, then more lap markers, then the smaller
        /// lapMarkerDistance. Two finished players fall through to the lap comparison.
        /// </summary>
        private int ComparePlayerPosition(PlayerObject p1, PlayerObject p2)
        {
            if (p1.state == GameState.Finished && p2.state != GameState.Finished)
            {
                return -1;
            }
            else if (p2.state == GameState.Finished && p1.state != GameState.Finished)
            {
                return 1;
            }
            else if (p1.lapPosition == 8 && p2.lapPosition != 8)
            {
                return 1;
            }
            else if (p2.lapPosition == 8 && p1.lapPosition != 8)
            {
                return -1;
            }
            else if (p1.lapPosition == 8 && p2.lapPosition == 8)
            {
                return 0;
            }
            else
            if (p1.lapCount < p2.lapCount)
            {
                return 1;
            }
            else if (p1.lapCount > p2.lapCount)
            {
                return -1;
            }
            else
            {
                if (p1.lapMarkerCount < p2.lapMarkerCount)
                {
                    return 1;
                }
                else if (p1.lapMarkerCount == p2.lapMarkerCount)
                {
                    if (p1.lapMarkerDistance < p2.lapMarkerDistance)
                    {
                        return -1;
                    }
                    else if (p1.lapMarkerDistance == p2.lapMarkerDistance)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return -1;
                }
            }


        }


        /// <summary>
        /// Returns the pNumber of the nearest eligible player by squared distance, or -1 if there
        /// is none. To be eligible a player must not be the ignored object, and must be active,
        /// unfinished, not podded and not invincible. The starting bound of 1e8 means players 10000
        /// or more units away are never chosen.
        /// </summary>
        public override int FindClosest(float x, float y, BaseObject ignore)
        {
            int targetPlayer = -1;
            float mag = 100000000.0f;
            float res, xTemp, yTemp;
            for (int i = 0; i < InGamePlayers.Length; i++)
            {
                PlayerObject p = InGamePlayers[i];
                if ((ignore == null || p != ignore) && (p.active && p.state != GameState.Finished && (!p.IsPodded)))
                {
                    if (!p.IsInvincible)
                    {
                        xTemp = Math.Abs(p.x - x);
                        yTemp = Math.Abs(p.y - y);
                        res = (xTemp * xTemp + yTemp * yTemp);
                        if (res < mag)
                        {
                            targetPlayer = InGamePlayers[i].pNumber;
                            mag = res;
                        }
                    }
                }
            }
            return targetPlayer;
        }

        /// <summary>
        /// With HumanOnly set, ghost-AI players are removed from game and party. Otherwise every
        /// empty slot is filled with a ghost-AI player. Either way the arrays are rebuilt and party
        /// options reset.
        /// </summary>
        public void FillParty()
        {
            if (GameStateManagement.ScreenManager.colMan.options.HumanOnly)
            {
                for (int i = 0; i < MaxPlayers; ++i)
                {
                    PlayerObject p = this.objects[i] as PlayerObject;
                    if (p.inGame && p.controlType == ControlType.GhostBasedAI)
                    {
                        p.inGame = false;
                        p.inParty = false; ;
                    }
                }
            }
            else
            {
                for (int i = 0; i < MaxPlayers; ++i)
                {
                    PlayerObject p = this.objects[i] as PlayerObject;
                    if (!p.inGame)
                    {
                        p.inGame = true;
                        p.inParty = true;
                        p.controlType = ControlType.GhostBasedAI;
                    }
                }
            }
            this.SetInGamePlayers();
            GameStateManagement.ScreenManager.colMan.options.ResetParty();
        }

        /// <summary>
        /// Returns every slot to player select with default name, white colour and a colour index
        /// equal to its pNumber. The name "Player" lets SetInGamePlayers give a human its head name
        /// later.
        /// </summary>
        public void EmptyParty()
        {
            for (int i = 0; i < MaxPlayers; ++i)
            {
                PlayerObject p = this.objects[i] as PlayerObject;
                p.inGame = false;
                p.inParty = false;
                p.state = GameState.PlayerSelect;
                p.Name = "Player";
                p.Colour = Color.White;
                p.colourIndex = p.pNumber;
            }
            this.SetInGamePlayers();
            GameStateManagement.ScreenManager.colMan.PartyHUD.Clear();
            GameStateManagement.ScreenManager.colMan.options.ResetParty();
        }

        /// <summary>
        /// Scans the first count slots, not only in-game players, and passes each player that is
        /// shooting a rail to the collision manager.
        /// </summary>
        internal void ShootRails()
        {
            for (int i = 0; i < count; ++i)
            {
                PlayerObject p = this.objects[i] as PlayerObject;
                if (p.IsShootingRail)
                {
                    GameStateManagement.ScreenManager.colMan.collisions.ShootRail(p);
                }
            }
        }
    }
}
