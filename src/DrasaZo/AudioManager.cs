/*
 * Plays the game's XACT audio. Initialize loads the engine, wave bank and sound bank, and the rest
 * of the class picks menu or track music and places one-shot and looping 3D cues relative to the
 * nearest registered listener. One-shot cues are handed to a listener's activeCues list when they
 * are played. Looping cues live in loopingCues and are reattached to their nearest listener on
 * every Update, around the listener updates and the engine update. Stop tears down race audio and
 * clears the listeners, so 3D cues return null until listeners are added again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
    public class AudioManager : GameComponent
    {
        public AudioEngine audioEngine;
        WaveBank waveBank;
        public SoundBank soundBank;

        Cue menuMusic;
        Cue trackMusic;

        /// <summary>
        /// 3D cues are positioned against these listeners; Update, Play3DCue and RegisterLoopingCue
        /// do nothing or return null while the list is empty.
        /// </summary>
        public List<GaldalorListener> listeners = new List<GaldalorListener>();

        /// <summary>
        /// Looping cues stay here until Stop removes them, and each Update gives every entry its
        /// current nearest listener.
        /// </summary>
        public List<LoopingCue3D> loopingCues = new List<LoopingCue3D>();

        /// <summary>
        /// Indexed by the integer value of a SoundCue, so the order here must match that enum's
        /// order.
        /// </summary>
        static string[] _soundCueNames = new[] 
        {
            "PickupCoin",
            "Pickup",
            "PickupTruffle",
            "ShootRocket",
            "ExplodePrimary",
            "JumpPad",
            "BoostPad",
            "PitRepair",
            "ItemPickup",
            "ColourCount",
            "ChargeBoost",
            "ShootMine",
            "ShootEMD",
            "Shoot50Cal",
            "FallOut",
            "FallOut2",
            "PlayerEjectWarning",
            "Bump",
            "TruffleTransfer"
        };

        public AudioManager(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            // The engine is created first because both banks are constructed from it.
            audioEngine = new AudioEngine(@"Content\XBoxSounds\DrasaZoSounds.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\XBoxSounds\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\XBoxSounds\Sound Bank.xsb");
            base.Initialize();

            // The menu cue is fetched but not played here; StartMenuMusic plays it.
            menuMusic = soundBank.GetCue("MenuMusic");
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The banks are disposed before the engine they were created from.
                if (disposing)
                {
                    soundBank.Dispose();
                    waveBank.Dispose();
                    audioEngine.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // With no listeners the whole 3D pass is skipped, including the audio engine update.
            if (listeners.Count > 0)
            {
                for (int i = 0; i < loopingCues.Count; i++)
                {
                    LoopingCue3D cue = loopingCues[i];
                    // Picking the listener again each frame lets a looping cue follow whichever
                    // listener is now closest; the result is null when every listener is more than
                    // 100 units away.
                    cue.dListener = FindClosestListener(cue.Emitter);
                    if (cue.dListener != null)
                    {
                        // The cue is attached only for the listener updates and the engine update
                        // below.
                        cue.dListener.activeCues.Add(cue);
                    }
                }

                for (int i = 0; i < listeners.Count; i++)
                {
                    listeners[i].Update();
                }
                audioEngine.Update();

                for (int i = 0; i < loopingCues.Count; i++)
                {
                    LoopingCue3D cue = loopingCues[i];
                    if (cue.dListener != null)
                    {
                        // Detaching it again stops activeCues from gaining a duplicate entry for
                        // the same looping cue every frame.
                        cue.dListener.activeCues.Remove(cue);
                    }
                }
            }
            base.Update(gameTime);
        }

        public LoopingCue3D RegisterLoopingCue(string cueName, IAudioEmitter emitter)
        {
            return RegisterLoopingCue(cueName, emitter, false);
        }

        /// <summary>
        /// Returns null without playing anything outside the Race state, unless DoOverride is true,
        /// and also when no listener is close enough. Otherwise the cue is fetched, positioned for
        /// the nearest listener, played, and kept in loopingCues so Update can track it.
        /// </summary>
        public LoopingCue3D RegisterLoopingCue(string cueName, IAudioEmitter emitter, bool DoOverride)
        {
            if ((!DoOverride) && (GameStateManagement.ScreenManager.colMan.options.State != GameState.Race))
            {
                return null;
            }
            GaldalorListener listener = FindClosestListener(emitter);
            if (listener != null)
            {
                LoopingCue3D cue = new LoopingCue3D()
                {
                    Cue = soundBank.GetCue(cueName),
                    Emitter = emitter,
                };
                loopingCues.Add(cue);
                listener.Apply3D(cue);
                cue.Cue.Play();
                return cue;
            }
            return null;
        }

        public Cue Play3DCue(SoundCue cueName, IAudioEmitter emitter)
        {
            // Maps the enum value to a name through _soundCueNames, so a value of 5 plays JumpPad.
            return Play3DCue(_soundCueNames[(int)cueName], emitter);
        }

        /// <summary>
        /// Plays only during a race and only when some listener is in range, so callers can get
        /// null back.
        /// </summary>
        public Cue Play3DCue(string cueName, IAudioEmitter emitter)
        {
            if (GameStateManagement.ScreenManager.colMan.options.State != GameState.Race)
            {
                return null;
            }
            GaldalorListener listener = FindClosestListener(emitter);
            if (listener != null)
            {
                Cue3D cue;
                // Reuses a Cue3D wrapper from the listener's pool when one is available instead of
                // allocating; the XACT cue inside is always a fresh one from the sound bank.
                if (listener.cuePool.Count > 0)
                {
                    cue = listener.cuePool.Pop();
                }
                else
                {
                    cue = new Cue3D();
                }
                cue.Cue = soundBank.GetCue(cueName);
                cue.Emitter = emitter;
                listener.Apply3D(cue);
                cue.Cue.Play();
                // Handed to the listener's activeCues, the same list Update temporarily fills with
                // looping cues.
                listener.activeCues.Add(cue);
                return cue.Cue;
            }
            return null;
        }

        /// <summary>
        /// Picks the listener with the smallest squared distance to the emitter. With exactly one
        /// listener, that listener is returned at any distance. With several, null is returned when
        /// even the best is more than 10000 squared units away, which is 100 units: an emitter 120
        /// units from every listener gives 14400 and plays nothing.
        /// </summary>
        private GaldalorListener FindClosestListener(IAudioEmitter emitter)
        {
            if (listeners.Count == 0)
            {
                return null;
            }
            GaldalorListener bestListener = listeners[0];
            if (listeners.Count > 1)
            {
                float bestDist = float.MaxValue;
                for (int i = 0; i < listeners.Count; i++)
                {
                    GaldalorListener tryL = listeners[i];
                    float tryDist = Vector3.DistanceSquared(emitter.Position, tryL.listener.Position);
                    if (tryDist < bestDist)
                    {
                        bestListener = tryL;
                        bestDist = tryDist;
                    }
                }
                if (bestDist > 10000)
                {
                    return null;
                }
            }
            return bestListener;
        }

        public void Stop()
        {
            // Stops and empties each listener's pool of reusable one-shot wrappers.
            foreach (GaldalorListener listener in listeners)
            {
                foreach (Cue3D cue in listener.cuePool)
                {
                    if (cue.Cue.IsPlaying)
                    {
                        cue.Cue.Stop(AudioStopOptions.AsAuthored);
                    }
                }
                listener.cuePool.Clear();
            }
            // A copy is iterated because entries are removed from loopingCues inside the loop.
            foreach (LoopingCue3D cue in loopingCues.ToArray())
            {
                // Loops emitted by players are only paused and stay registered; all other loops
                // are stopped and dropped.
                PlayerObject player = cue.Emitter as PlayerObject;
                if (player == null)
                {
                    if (cue.Cue.IsPlaying)
                    {
                        cue.Cue.Stop(AudioStopOptions.AsAuthored);
                    }
                    loopingCues.Remove(cue);
                }
                else
                {
                    if (cue.Cue.IsPlaying)
                    {
                        cue.Cue.Pause();
                    }
                }
            }
            StopTrackMusic();
            // Clearing the listeners makes later 3D cue calls return null until listeners are
            // registered again.
            listeners.Clear();
        }

        public void StartMenuMusic()
        {
            if ((trackMusic != null) && (trackMusic.IsPlaying))
            {
                trackMusic.Stop(AudioStopOptions.AsAuthored);
            }
            // An XACT cue cannot be played again once it has stopped, so a finished menu cue is
            // disposed and replaced by a fresh one. A cue that is still playing is left alone.
            if (menuMusic.IsPlaying == false)
            {
                menuMusic.Dispose();
                menuMusic = soundBank.GetCue("MenuMusic");
                menuMusic.Play();
            }
        }

        public void StopMenuMusic()
        {
            if (menuMusic.IsPlaying)
            {
                menuMusic.Stop(AudioStopOptions.AsAuthored);
            }
        }

        /// <summary>
        /// Stops the menu music and any running track, then applies the Music category volume from
        /// the options before fetching the new track. A running track stops Immediately here, while
        /// the menu music stops as authored.
        /// </summary>
        public void StartTrackMusic()
        {
            if (menuMusic.IsPlaying)
            {
                menuMusic.Stop(AudioStopOptions.AsAuthored);
            }
            if ((trackMusic != null) && trackMusic.IsPlaying)
            {
                trackMusic.Stop(AudioStopOptions.Immediate);
            }
            GameStateManagement.ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music").SetVolume(GameStateManagement.ScreenManager.colMan.options.MusicVolume);

            // The cue name is built from the level's file prefix, so a prefix of Ice asks for
            // TrackIceMusic; if the sound bank throws for that name, TrackDefaultMusic plays
            // instead.
            try
            {
                trackMusic = soundBank.GetCue("Track" + GameStateManagement.ScreenManager.colMan.options.CurrentLevel.FilePrefix + "Music");
            }
            catch (Exception)
            {
                trackMusic = soundBank.GetCue("TrackDefaultMusic");
            }
            trackMusic.Play();
        }

        public void StopTrackMusic()
        {
            if ((trackMusic != null) && trackMusic.IsPlaying)
            {
                trackMusic.Stop(AudioStopOptions.AsAuthored);
            }
        }
    }

    /// <summary>
    /// Pairs a cue with the emitter whose position it follows.
    /// </summary>
    public class Cue3D
    {
        public Cue Cue;
        public IAudioEmitter Emitter;
    }

    public class LoopingCue3D : Cue3D
    {
        /// <summary>
        /// The listener chosen for this cue in the current Update, or null when none was in range.
        /// </summary>
        public GaldalorListener dListener;
    }
}
