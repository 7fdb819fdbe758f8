#region File Description
//-----------------------------------------------------------------------------
// GameOptions.cs
//
// Supplies overall game options and menu navigation
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using System.Linq;
#endregion

namespace DrasaZo
{
    /// <summary>
    /// Holds the match settings (laps, game type, loop type, item mode, volumes and class) and
    /// drives level choice, event setup and the saving of settings and cup awards. Menus use the
    /// Cycle methods to step an option and the Get...Texture methods to pick its graphic.
    /// SelectFirstLevel and SelectNextLevel choose tracks through CurrentLevel, which keeps the
    /// last eight tracks so the random picker can avoid them. PreloadEvent resets the level, sets
    /// the pre-race state and a three-minute clock, then runs the setup for the current mode, which
    /// marks who is in the game before SetInGamePlayers runs. Players, audio, the storage device
    /// and the options instance itself are reached through the static ScreenManager.colMan, and
    /// LoadDefaults and SaveDefaults share one binary layout: two floats, two ints, then three
    /// shorts per race cup.
    /// </summary>
    public class GameOptions
    {
        /// <summary>
        /// Container name that both LoadDefaults and SaveDefaults pass to OpenContainer, so they
        /// open the same save file.
        /// </summary>
        private const string SaveGamePrefix = "BelbeTroWTPlaytest";
        #region PROPERTIES
        #region FIELDS

        int _lapCount;
        GameType _gameType;
        GameLoopType _gameLoopType;
        int _raceCount;
        /// <summary>
        /// Backing list of VisitedLevels. The CurrentLevel setter fills it, and SelectPrevLevel and
        /// ResetParty clear it.
        /// </summary>
        List<Track> _visitedLevels;
        /// <summary>
        /// Backing field of State. The State setter also copies each new value to every in-game
        /// player.
        /// </summary>
        GameState _state;

        #endregion

        #region INTERNALS
        
        /// <summary>
        /// Countdown clock in seconds. PreloadEvent sets it to 180 and UpdateGameTime subtracts
        /// frame time from it.
        /// </summary>
        public float GameTime;
        public string GameTimeString;
        /// <summary>
        /// The whole seconds of GameTime that were last formatted. GameTimeString is rebuilt only
        /// when this value changes.
        /// </summary>
        public int RoundedGameTime;
        public TrackMappings Tracks;
        public ItemMode ItemsMode;
        /// <summary>
        /// The lap counts that CycleLapCount steps through, in that order.
        /// </summary>
        public List<int> LapCountOptions;
        /// <summary>
        /// Number of the current race in the series. SeriesComplete compares it with RaceCount.
        /// </summary>
        public int LevelCount;
        public bool HumanOnly;
        public bool PenaltiesEnabled;
        public float MusicVolume;
        public float SFXVolume;

        public bool BypassStorage;

        
        /// <summary>
        /// Backing field of PlayerWithControl. StartInfected calls DoInfect on it, so it must be
        /// set before an Infection event starts.
        /// </summary>
        private PlayerObject _playerWithControl;

        /// <summary>
        /// Party round counter, set back to 1 by ResetParty.
        /// </summary>
        public int PartyRoundCount;
        /// <summary>
        /// Round limit that CyclePartyRoundCount steps through 5, 10, 15 and 20.
        /// </summary>
        public int MaxPartyRoundCount;
        public bool WinnerTakesItAll;
        public bool WinnerTakesItAllEnabled;
        /// <summary>
        /// Combined with ItemsMode in HasWeaponsEnabled. That property's setter writes only this
        /// field.
        /// </summary>
        bool _levelWeaponsEnabled;
        /// <summary>
        /// Index into CurrentCup.Tracks. SelectNextLevel moves it forward and SelectPrevLevel moves
        /// it back.
        /// </summary>
        private int _levelNumber;
        Track _currentLevel;
        public Cup CurrentCup;
        CCClass _ccClass;
        /// <summary>
        /// Speed multiplier chosen by the Class setter. The constructor writes _ccClass and this
        /// field directly, so a new instance starts at class A with 1, not the 0.9 the setter gives
        /// for A.
        /// </summary>
        public float CCClassDelta;
        public float ElasticBanding;

        /// <summary>
        /// Setting the player also refreshes the control display of the party HUD through the
        /// shared collection manager.
        /// </summary>
        public PlayerObject PlayerWithControl
        {
            get { return _playerWithControl; }
            set { _playerWithControl = value;
            GameStateManagement.ScreenManager.colMan.PartyHUD.SetControlHUD();
            }
        }
        #endregion
        #endregion

        
        
        #region PUBLIC
        /// <summary>
        /// Starts as a three-lap party race with shop items, the player-select state and class A.
        /// LoadContent later replaces the Tracks built here.
        /// </summary>
        public GameOptions()
        {
            _lapCount = 3;
            _gameType = GameType.Race;
            _gameLoopType = GameLoopType.Party;

            _raceCount = 1;
            _visitedLevels = new List<Track>();
            _state = GameState.PlayerSelect;

            GameTime = 0;
            GameTimeString = "";
            RoundedGameTime = 0;
            Tracks = new TrackMappings();

            ItemsMode = ItemMode.Shop;
            
            // Position in this list matters, because CycleLapCount and GetLapsTexture both work
            // from an option's index.
            List<int> lapOps = new List<int>();
            lapOps.Add(1);
            lapOps.Add(3);
            lapOps.Add(5);
            lapOps.Add(10);
            LapCountOptions = lapOps;

            
            MusicVolume = 0.5f;
            SFXVolume = 1.8f;

            BypassStorage = false;
            WinnerTakesItAllEnabled = true;
            _levelWeaponsEnabled = true;
            _ccClass = CCClass.A;
            CCClassDelta = 1;

            ElasticBanding = 0.2f;
            MaxPartyRoundCount = 5;
            HumanOnly = false;
            PenaltiesEnabled = true;
            ShopEnabled = true;
        }

        /// <summary>
        /// Steps 5 to 10, 15 and 20. From 20 it goes to 25, which is over the limit, so it wraps
        /// back to 5.
        /// </summary>
        public void CyclePartyRoundCount()
        {
            MaxPartyRoundCount += 5;
            if (MaxPartyRoundCount > 20) MaxPartyRoundCount = 5;
        }

        public int LapCount
        {
            get { return _lapCount; }
            set { _lapCount = value; }
        }
        
        /// <summary>
        /// Moves to the next lap option and wraps at the end. From 10, the index goes from 3 to 4,
        /// past the last entry, so the count becomes 1. A count that is not in the list gives
        /// IndexOf -1, which steps to index 0, also 1.
        /// </summary>
        public void CycleLapCount()
        {
            int i = LapCountOptions.IndexOf(LapCount);
            i++;
            if (i >= LapCountOptions.Count) i = 0;
            LapCount = LapCountOptions[i];
        }

        public int GetLapsTexture()
        {
            GameOptions options = GameStateManagement.ScreenManager.colMan.options;
            // Reads the shared options instance. The texture index is Laps1 plus the option's
            // position: 5 laps sits at index 2 and gives 12; a value not in the list gives 9.
            int i = options.LapCountOptions.IndexOf(options.LapCount);
            return (int)MenuGraphic.Laps1 + i;
        }
        
        public GameType GameType
        {
            get { return _gameType; }
            set { _gameType = value; }
        }

        public GameLoopType GameLoopType
        {
            get { return _gameLoopType; }
            set { _gameLoopType = value; }
        }

        /// <summary>
        /// The getter is true only in Shop mode.
        /// </summary>
        public bool ShopEnabled
        {
            get { return ItemsMode == ItemMode.Shop; }
            set { ItemsMode = ItemMode.Shop; }
        }

        /// <summary>
        /// The order of the ItemMode values decides the order of this cycle.
        /// </summary>
        public void CycleItemMode()
        {
            // Any value past Off wraps back to Shop.
            ItemsMode++;
            {
                if (ItemsMode > ItemMode.Off)
                    ItemsMode = ItemMode.Shop;
            }
        }

        /// <summary>
        /// Item graphics must sit in MenuGraphic in the same order as the ItemMode values, starting
        /// at ItemsShop.
        /// </summary>
        public int GetItemTexture()
        {
            // The texture index is ItemsShop plus the enum's numeric value.
            return (int)MenuGraphic.ItemsShop + (int) ItemsMode;
        }
        
        /// <summary>
        /// True only when items are not Off and the level flag is set. The setter changes only that
        /// flag, so setting it true, as StartRace does, still leaves weapons off while ItemsMode is
        /// Off.
        /// </summary>
        public bool HasWeaponsEnabled
        {
            get { return (ItemsMode != ItemMode.Off && _levelWeaponsEnabled); }
            set { _levelWeaponsEnabled = value; }
        }
        
        public int RaceCount
        {
            get { return _raceCount; }
            set { _raceCount = value; }
        }
        
        /// <summary>
        /// Setting a track adds it to VisitedLevels before storing it, so a track set twice appears
        /// twice. Setting null clears the current track and leaves the list as it is.
        /// </summary>
        public Track CurrentLevel
        {
            get { return _currentLevel; }
            set
            {
                if (value != null)
                {
                    VisitedLevels.Add(value);
                    // Keeps the visited list, used by the random track picker, to the last 8
                    // entries: the oldest goes.
                    while (VisitedLevels.Count > 8)
                    {
                        VisitedLevels.RemoveAt(0);
                    }
                }
                _currentLevel = value;
                
            }
        }

        /// <summary>
        /// Setting the class also sets CCClassDelta: 0.9 for A, 1 for B and 1.2 for any other
        /// value.
        /// </summary>
        public CCClass Class
        {
            get { return _ccClass; }
            set
            {
                _ccClass = value;
                switch (_ccClass)
                {
                    case CCClass.A: CCClassDelta = 0.9f;
                        break;
                    case CCClass.B: CCClassDelta = 1f;
                        break;
                    default: CCClassDelta = 1.2f;
                        break;
                }
            }
        }

        /// <summary>
        /// If InGamePlayers is not null, each player in it receives the new state first. Only then
        /// is the state stored here.
        /// </summary>
        public GameState State
        {
            get { return _state; }
            set {
            if (GameStateManagement.ScreenManager.colMan.players.InGamePlayers != null)
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
                {
                    player.state = value;
                }
            _state = value;
            }
        }
        
        public List<Track> VisitedLevels
        {
            get { return _visitedLevels; }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Replaces the TrackMappings made in the constructor. Its RaceCups are read by the save
        /// code, the award checks and the random track picker.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            Tracks = content.Load<TrackMappings>(@"Content/TrackMappings");
        }

        /// <summary>
        /// Sets up the first race of a series. It does nothing in time trial. Random loops pick a
        /// track here. Party loops set a one-race series and choose no track here. Any other loop
        /// type plays five races starting at the first track of CurrentCup, so CurrentCup must be
        /// set. Skid marks are cleared in every case that does not return early.
        /// </summary>
        public void SelectFirstLevel()
        {
            if (GameType == GameType.TimeTrial) return;
            LevelCount = 1;
            _levelNumber = 0;

            if (GameLoopType == GameLoopType.Random)
            {

                SelectRandomRaceTrack();
            } else
            if (GameLoopType == GameLoopType.Party)
            {
                RaceCount = 1;

                
            } else
            {
                RaceCount = 5;
                CurrentLevel = CurrentCup.Tracks[0];

            }

            GameStateManagement.ScreenManager.colMan.backGround.ResetSkids();
        }

        /// <summary>
        /// In random mode, outside the editor, this picks a new random track. Otherwise it moves
        /// through CurrentCup and wraps: with four tracks, index 3 becomes 4, which goes back to 0.
        /// LevelCount rises by one either way.
        /// </summary>
        public void SelectNextLevel()
        {
            if (!GameStateManagement.ScreenManager.colMan.InEditMode
                && GameLoopType == GameLoopType.Random)
            {
                SelectRandomRaceTrack();
            }
            else
            {
                
                _levelNumber++;
                

                if (_levelNumber >= CurrentCup.Tracks.Count)
                {
                    _levelNumber = 0;

                }
                CurrentLevel = CurrentCup.Tracks[_levelNumber];

            }
            LevelCount++;

            GameStateManagement.ScreenManager.colMan.backGround.ResetSkids();
        }

        /// <summary>
        /// Moves the index back without setting CurrentLevel. For Battle and Infection, -1 wraps to
        /// 2. For other types it wraps to maxLevels - 1. The visited list is then emptied.
        /// </summary>
        public void SelectPrevLevel()
        {
            _levelNumber--;
            if (GameType == GameType.Battle || GameType == GameType.Infection)
            {
                if (_levelNumber<0)
                {
                    _levelNumber = 2;
                }
                
            }
            else
            {
                if (_levelNumber < 0)
                {
                    _levelNumber = GameStateManagement.ScreenManager.colMan.maxLevels -1;
                }
            }
            VisitedLevels.Clear();
        }
        
        /// <summary>
        /// True only when the counts are exactly equal. For example, a five-race cup starts at
        /// LevelCount 1 and reaches 5 after four SelectNextLevel calls.
        /// </summary>
        public bool SeriesComplete()
        {
            return (LevelCount == RaceCount) ;
        }

        /// <summary>
        /// Uses the State setter, so every in-game player also returns to player select.
        /// </summary>
        internal void EndGame()
        {
            State = GameState.PlayerSelect;
        }

        /// <summary>
        /// For each player object, clears party points and stats. In-game players also get a zero
        /// meter and item slots reset to subType 0, with slot 0 set to 2. The points lists are then
        /// spread across the screen, and the visited tracks, round types and round counters are
        /// reset.
        /// </summary>
        public void ResetParty()
        {
            int i = 0;
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.objects.OfType<PlayerObject>())
            {
                player.PartyPoints.Clear();
                player.stats.ClearAllStats();

                if (player.inGame)
                {
                    player.galdalorMeter = 0;
                    for (int j = 0; j < player.items.Length; j++)
                        player.items[j].subType = 0;
                    player.items[0].subType = 2;
                }

                // Integer arithmetic, left to right. With a 1280-wide viewport, four party players
                // and a listWidth of 200: 640 - 800/2 = 240, plus halfListWidth, plus 200 for each
                // earlier player object.
                int listPosition = GameStateManagement.ScreenManager.colMan.device.Viewport.Width / 2 - PartyPoints.listWidth *
                                GameStateManagement.ScreenManager.colMan.players.InPartyPlayers.Length/2 + PartyPoints.halfListWidth + PartyPoints.listWidth*i;
                player.PartyPoints.SetListCentre(listPosition);
                i++;
            }
            VisitedLevels.Clear();
            GameStateManagement.ScreenManager.colMan.resultsTable.roundTypes.Clear();
            PartyRoundCount = 1;
            WinnerTakesItAll = false;
        }

        /// <summary>
        /// Finishes the level before stopping all audio.
        /// </summary>
        public void Stop()
        {
            GameStateManagement.ScreenManager.colMan.FinishLevel();
            GameStateManagement.ScreenManager.colMan.audioManager.Stop();
        }

        /// <summary>
        /// Order matters here. Menu music stops, the level resets, and the state becomes PreRace,
        /// which is copied to the current in-game players. Next the clock is set to three minutes
        /// and the mode setup changes who is in the game. StartLevel then runs. A GameType not
        /// listed gets no setup. The caller receives a new gameplay screen to show.
        /// </summary>
        public GameStateManagement.GameScreen PreloadEvent()
        {
            GameStateManagement.ScreenManager.colMan.audioManager.StopMenuMusic();
            GameStateManagement.ScreenManager.colMan.ResetLevel();
            // Sets the state through the shared instance in colMan, not necessarily this object.
            GameStateManagement.ScreenManager.colMan.options.State = GameState.PreRace;
            GameTime = 180.0f;
            RoundedGameTime = 180;
            GameTimeString = "03:00";

            switch (GameType)
            {
                case GameType.Race :
                    StartRace(); 
                    break;
                case GameType.Battle :
                    StartBattle();
                    break;
                case GameType.Drag :
                    StartDrag();
                    break;
                case GameType.TimeTrial:
                    StartTimeTrial();
                    break;
                case GameType.Infection:
                    StartInfected();
                    break;
                
            }
            GameStateManagement.ScreenManager.colMan.StartLevel();
            return new GameStateManagement.GameplayScreen();
        }

        /// <summary>
        /// Plays the start cue and starts the floor ambience. This is kept apart from PreloadEvent,
        /// which only prepares the level.
        /// </summary>
        public void StartEvent()
        {
            GameStateManagement.ScreenManager.colMan.audioManager.soundBank.PlayCue("RaceStart");
            GameStateManagement.ScreenManager.colMan.floors.StartAmbientSounds();
        }

        
        /// <summary>
        /// With HumanOnly, current in-game players are dropped and only party players are put back.
        /// Otherwise every player slot not in the game becomes ghost-based AI, and each non-human
        /// player gets AI weapon defaults. SetInGamePlayers comes last, after all inGame flags are
        /// set.
        /// </summary>
        private void StartRace()
        {
            GameStateManagement.ScreenManager.colMan.IsPaused = false;
            HasWeaponsEnabled = true;
            
            if (GameStateManagement.ScreenManager.colMan.options.HumanOnly)
            {
                foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
                    player.inGame = false;
                foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InPartyPlayers)
                    player.inGame = true;
            }
            else
            {
                //add AI
                for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.count; i++)
                {
                    // The first count entries of objects are treated as PlayerObject instances.
                    PlayerObject fill = GameStateManagement.ScreenManager.colMan.players.objects[i] as PlayerObject;
                    if (!fill.inGame)
                    {
                        fill.controlType = ControlType.GhostBasedAI;
                        fill.inGame = true;
                    }
                    if (!fill.controlType.IsHuman) 
                        GhostData.SetAIWeaponDefaults(fill);
                }
            }
            GameStateManagement.ScreenManager.colMan.players.SetInGamePlayers();
        }

        /// <summary>
        /// Battle takes only the human party players, a single race and a fixed light position,
        /// with weapons on unless items are Off.
        /// </summary>
        private void StartBattle()
        {
            GameStateManagement.ScreenManager.colMan.IsPaused = false;
            GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(100, 100, 40, 0);
            //set out battle
            HasWeaponsEnabled = true;
            LevelCount = 1;
            RaceCount = 1;
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
                player.inGame = false;
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers)
                player.inGame = true;
            GameStateManagement.ScreenManager.colMan.players.SetInGamePlayers();
        }

        /// <summary>
        /// Like race setup, but weapons are off, AI players get no weapon defaults, and the series
        /// is one race.
        /// </summary>
        private void StartDrag()
        {
            GameStateManagement.ScreenManager.colMan.IsPaused = false;
            GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(100, 100, 40, 0);
            //set out battle

            
            HasWeaponsEnabled = false;

            if (GameStateManagement.ScreenManager.colMan.options.HumanOnly)
            {
                foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
                    player.inGame = false;
                foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InPartyPlayers)
                    player.inGame = true;
            }
            else
            {
                //add AI
                for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.count; i++)
                {
                    PlayerObject fill = GameStateManagement.ScreenManager.colMan.players.objects[i] as PlayerObject;
                    if (!fill.inGame)
                    {
                        fill.controlType = ControlType.GhostBasedAI;
                        fill.inGame = true;
                    }
                }
            }
            LevelCount = 1;
            RaceCount = 1;
            GameStateManagement.ScreenManager.colMan.players.SetInGamePlayers();
        }

        /// <summary>
        /// Takes every non-human player out of the party and the game. Slot 5 then becomes a
        /// half-transparent F1 ghost that cannot be bumped and ignores gravity, so objects must
        /// hold at least six entries. The ghost gets the Race state directly, after
        /// SetInGamePlayers.
        /// </summary>
        private void StartTimeTrial()
        {
            GameStateManagement.ScreenManager.colMan.IsPaused = false;
            HasWeaponsEnabled = false;
            

            for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.count; i++)
            {
                PlayerObject player = GameStateManagement.ScreenManager.colMan.players.objects[i] as PlayerObject;
                if (!player.controlType.IsHuman)
                {
                    player.inParty = false;
                    player.inGame = false;
                }
            }
            PlayerObject ghost = GameStateManagement.ScreenManager.colMan.players.objects[5] as PlayerObject;
            ghost.controlType = ControlType.Ghost;
            ghost.inGame = true;
            ghost.onTrack = true;
            ghost.maskColour = new Vector4(1, 1, 1, 0.5f);
            ghost.Car = CarDetails.F1;
            ghost.carIndex = 0;
            ghost.IsDummyObject = true;
            ghost.bumpable = false;
            ghost.DoesGravity = false;
            ghost.ResetPhysics();

            GameStateManagement.ScreenManager.colMan.players.SetInGamePlayers();
            ghost.state = GameState.Race;
        }




        /// <summary>
        /// Same player setup as battle, but with weapons off. PlayerWithControl is then infected
        /// and must already be set.
        /// </summary>
        private void StartInfected()
        {
            GameStateManagement.ScreenManager.colMan.IsPaused = false;
            GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(100, 100, 40, 0);
            //set out battle
            HasWeaponsEnabled = false;
            LevelCount = 1;
            RaceCount = 1;
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
                player.inGame = false;
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers)
                player.inGame = true;
            GameStateManagement.ScreenManager.colMan.players.SetInGamePlayers();
            _playerWithControl.DoInfect();
        }
        #region SERIES

        
        
        #endregion
        #region SAVE_GAME

                /// <summary>
                /// Blocks the calling thread until the device has opened the container. The caller
                /// owns the container and must dispose it, as LoadDefaults and SaveDefaults do in
                /// their finally blocks.
                /// </summary>
                public static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
                {
                    // Begin the asynchronous operation to open the container
                    IAsyncResult result = storageDevice.BeginOpenContainer(saveGameName, null, null);
                    // Wait for the WaitHandle to become signaled.
                    result.AsyncWaitHandle.WaitOne();
                    // Get the opened StorageContainer.
                    StorageContainer container = storageDevice.EndOpenContainer(result);
                    // Close the wait handle.
                    result.AsyncWaitHandle.Close();
                    return container;
                }
        
        /// <summary>
        /// Reads the file in the order SaveDefaults writes it, with a separate fallback for each
        /// part: volumes fall back to 0.5 and 1.0, and the safe area to 40 by 30. Once award
        /// reading fails, the cups left keep the awards they already had. A missing file or
        /// container is caught, and the settings stay as they were.
        /// </summary>
        internal void LoadDefaults()
        {
            StorageContainer container = null;
            try
            {
                container = OpenContainer(GameStateManagement.ScreenManager.colMan.storageDevice, SaveGamePrefix);
                
                //open savegame
                string filename = "savegame.sav";
                
                using (BinaryReader reader = new BinaryReader(container.OpenFile(filename, FileMode.Open, FileAccess.Read)))
                {
                    try
                    {
                        MusicVolume = reader.ReadSingle();
                        SFXVolume = reader.ReadSingle();
                    }
                    catch (Exception e)
                    {
                        MusicVolume = 0.5f;
                        SFXVolume = 1.0f;
                    }
                    // The volumes are applied to the audio categories whether they were read from
                    // the file or fell back to defaults.
                    GameStateManagement.ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music").SetVolume(MusicVolume);
                    GameStateManagement.ScreenManager.colMan.audioManager.audioEngine.GetCategory("Default").SetVolume(SFXVolume);
                    try
                    {
                        CollectionManager.safeX = reader.ReadInt32();
                        CollectionManager.safeY = reader.ReadInt32();
                    }
                    catch (Exception e)
                    {
                        CollectionManager.safeX = 40;
                        CollectionManager.safeY = 30;
                    }

                    foreach (Cup cup in Tracks.RaceCups)
                    {
                        try
                        {
                            for (int i = 0;i < 3;i++)
                            {
                                int award = reader.ReadInt16();
                                // Values outside 0 to 3 are stored as 0.
                                if (award > 3 || award < 0) award = 0;
                                cup.Awards[i] = (Award)award;
                            }
                            

                        }
                        catch (Exception e)
                        {
                            continue;
                        }
                        
                    }

                    reader.Close();
                    
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // The container is closed here on every path, a missing or unreadable file included.
                if (container != null)
                    container.Dispose();
            }
        }

        /// <summary>
        /// Saves only outside trial mode and only with a connected storage device. The old file is
        /// deleted and a new one written in the layout LoadDefaults reads. Any error is caught and
        /// nothing is reported.
        /// </summary>
        internal void SaveDefaults()
        {
            if (!GameStateManagement.ScreenManager.colMan.isTrial && GameStateManagement.ScreenManager.colMan.storageDevice != null && GameStateManagement.ScreenManager.colMan.storageDevice.IsConnected) 
            {
                StorageContainer container = null;
                try
                {
                    container = OpenContainer(GameStateManagement.ScreenManager.colMan.storageDevice, SaveGamePrefix);

                    //determine file name
                    string filename = "savegame.sav";

                    //delete old savegame data
                    if (container.FileExists(filename))
                    {
                        container.DeleteFile(filename);
                    }

                    //create new file for save
                    using (BinaryWriter writer = new BinaryWriter(container.OpenFile(filename, FileMode.Create)))
                    {
                        //write game values
                        writer.Write(MusicVolume);
                        writer.Write(SFXVolume);
                        writer.Write(CollectionManager.safeX);
                        writer.Write(CollectionManager.safeY);
                        //awards
                        foreach(Cup cup in Tracks.RaceCups)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                // Each award is written as a 16-bit value to match ReadInt16 in
                                // LoadDefaults.
                                writer.Write((short)cup.Awards[i]);
                            }
                        }
                        

                        writer.Close();

                    }
                }
                catch (Exception e)
                {
                }
                finally
                {
                    // The container is closed here on every path, a failed write included.
                    if (container != null)
                        container.Dispose();
                }
            }
    }

        /// <summary>
        /// Returns false when nobody is signed in, and true otherwise. With no connected storage
        /// device, it also opens the device selector unless the Guide is already showing. The
        /// choice arrives later in GetDevice, so true does not mean storage is ready.
        /// </summary>
        public bool LookupProfileData()
        {
            // Look up the profile of the person playing the game.
            bool nobodyHome = Gamer.SignedInGamers.Count == 0;
            if (nobodyHome)
            {
                return false;

            }
            if (GameStateManagement.ScreenManager.colMan.storageDevice == null || !GameStateManagement.ScreenManager.colMan.storageDevice.IsConnected)
            {
                try
                {
                    if (!Guide.IsVisible)
                    {
                        StorageDevice.BeginShowSelector(GetDevice, "GetDeafaultSavegameLocation");
                    }
                }
                catch (Exception e)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Callback for the device selector. A connected device is stored and the settings are
        /// loaded from it. A null or disconnected result leaves the current device as it is.
        /// </summary>
        private void GetDevice(IAsyncResult result)
        {
            StorageDevice device = StorageDevice.EndShowSelector(result);
            if (device!= null && device.IsConnected)
            {
                GameStateManagement.ScreenManager.colMan.storageDevice = device;
                GameStateManagement.ScreenManager.colMan.options.LoadDefaults();
            }

        }

        /// <summary>
        /// Sets all three awards of each race cup to 0 and then calls SaveDefaults, which writes
        /// them only when its storage conditions hold.
        /// </summary>
        internal void ClearAwards()
        {
            foreach (Cup cup in Tracks.RaceCups)
                for (int i = 0; i < 3; i++)
                {
                    cup.Awards[i] = 0;
                }

                    SaveDefaults();
        }
        #endregion
        /// <summary>
        /// Picks a random cup and track, and picks again while the track is in VisitedLevels, at
        /// most maxLevels more times. After that the last pick is used even if it was visited. The
        /// CurrentLevel setter then adds it to the list.
        /// </summary>
        internal void SelectRandomRaceTrack()
        {
            int maxSearches = 0;
            Cup cup = Tracks.RaceCups[GameStateManagement.ScreenManager.colMan.rand.Next(Tracks.RaceCups.Count)];
            cup = Tracks.RaceCups[GameStateManagement.ScreenManager.colMan.rand.Next(Tracks.RaceCups.Count)];
            Track track = cup.Tracks[GameStateManagement.ScreenManager.colMan.rand.Next(cup.Tracks.Count)];
            while (VisitedLevels.Contains(track) && maxSearches < GameStateManagement.ScreenManager.colMan.maxLevels)
            {
                cup = Tracks.RaceCups[GameStateManagement.ScreenManager.colMan.rand.Next(Tracks.RaceCups.Count)];
                cup = Tracks.RaceCups[GameStateManagement.ScreenManager.colMan.rand.Next(Tracks.RaceCups.Count)];

                track = cup.Tracks[GameStateManagement.ScreenManager.colMan.rand.Next(cup.Tracks.Count)];
                maxSearches++;
            }
            CurrentLevel = track;
        }

        /// <summary>
        /// Counts the clock down and truncates toward zero, so 179.4 gives 179. The string is
        /// rebuilt only when the whole second changes.
        /// </summary>
        internal void UpdateGameTime(float deltaTime)
        {
            GameTime -= deltaTime;
            int time = (int)GameTime;
            if (RoundedGameTime != time)
            {
                RoundedGameTime = time;
                TimeSpan ts = TimeSpan.FromSeconds(RoundedGameTime);
                // Minutes and seconds, in the "03:00" style set in PreloadEvent: 179 s gives "02:59".
                GameTimeString = String.Format("{0:mm\\:ss}", ts);
            }
        }

        /// <summary>
        /// Resets each in-game player's colour. If the galdalorColours entry for the head is white,
        /// the colour comes from the colour index times colourAngle. Otherwise the table colour is
        /// used.
        /// </summary>
        public void FinishInfection()
        {
            foreach (PlayerObject player in GameStateManagement.ScreenManager.colMan.players.InGamePlayers)
            {
                if (GameStateManagement.ScreenManager.colMan.players.galdalorColours[player.headIndex] == Color.White)
                {
                    player.Colour = PooMath.MixedColourFromAngle(player.colourIndex * PlayerCollection.colourAngle);
                }
                else
                {
                    player.Colour = GameStateManagement.ScreenManager.colMan.players.galdalorColours[player.headIndex];
                }
            }
        }
        /// <summary>
        /// Counts every award slot that is not None across all race cups. A cup is locked while the
        /// count is below ccClass * 3 + cup: class 1, cup 2 needs 5 awards.
        /// </summary>
        public bool AwardLocked(int cup, int ccClass)
        {
            int awardCount = 0;
            for (int i = 0; i < Tracks.RaceCups.Count; i++)
                for (int j = 0; j < 3; j++)
                {
                    if (Tracks.RaceCups[i].Awards[j] != Award.None) awardCount++;
                }
            
            int required = ccClass * 3 + cup;
            return required > awardCount;

        }

        /// <summary>
        /// A class needs ccClass * 3 awards across all cups. Class 0 is never locked, and class 2
        /// needs 6.
        /// </summary>
        public bool CCLocked(int ccClass)
        {
            int awardCount = 0;
            for (int i = 0; i < Tracks.RaceCups.Count; i++)
                for (int j = 0; j < 3; j++)
                {
                    if (Tracks.RaceCups[i].Awards[j] != Award.None) awardCount++;
                }

            int required = ccClass * 3;
            return required > awardCount;

        }
        #endregion
    }
}
