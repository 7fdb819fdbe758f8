using System;
using System.Linq;
using System.Threading;
using DrasaZo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace BelbeTro.Tests
{
    /// <summary>The XACT files the build writes, read through the game's AudioManager (run with ALSOFT_DRIVERS=null).</summary>
    public class AudioTests
    {
        static readonly string[] LoopingCues =
        {
            "MenuMusic", "IntroMusic", "TrackDefaultMusic", "PlayerEngine", "SkidRepeat", "RocketRepeat"
        };

        /// <summary>Every cue the code plays or gets: the SoundCue enum, the names it plays, the names it builds.</summary>
        static readonly string[] CueNames = Enum.GetNames(typeof(SoundCue))
            .Concat(LoopingCues)
            .Concat(new[]
            {
                "PodiumRace", "PodiumComp", "RaceStart", "RaceLap", "RaceLastLap", "RaceFinish", "MenuMove",
                "MenuSelect", "ShopFail", "ShopSuccess", "DropAward", "ExplodeSecondary", "Penalty", "WinnerTakesItAll"
            })
            .Concat(Enumerable.Range(0, 3).Select(i => "Car" + i + "Select"))
            .Concat(Enumerable.Range(0, 9).Select(i => "D" + i + "No"))
            .ToArray();

        /// <summary>
        /// One Game for these tests, never disposed: Game.Dispose shuts OpenAL down for the rest of the process.
        /// </summary>
        static readonly Game Game = new Game();

        static void WithAudio(Action<AudioManager> test)
        {
            using (var audio = new AudioManager(Game))
            {
                audio.Initialize();
                test(audio);
            }
        }

        [Fact]
        public void AudioManager_InitialisesFromTheBuiltFiles_WithTheOptionsCategories()
        {
            WithAudio(audio =>
            {
                audio.audioEngine.GetCategory("Music").SetVolume(0.5f);
                audio.audioEngine.GetCategory("Default").SetVolume(1f);
                audio.StartMenuMusic();
                audio.StopMenuMusic();
            });
        }

        [Fact]
        public void EveryCue_IsPlayedIn3DWithItsPitchSet_AndOnlyLoopsOutliveTheirWave()
        {
            WithAudio(audio =>
            {
                var listener = new AudioListener();
                var emitter = new AudioEmitter { Position = new Vector3(3, 0, 4) };
                Cue[] cues = CueNames.Select(audio.soundBank.GetCue).ToArray();
                foreach (Cue cue in cues)
                {
                    cue.Apply3D(listener, emitter);
                    cue.Play();
                    cue.SetVariable("Pitch", 0.5f);
                    Assert.True(cue.IsPlaying, cue.Name);
                }

                // The silent waves last 10 ms.
                Thread.Sleep(300);
                audio.audioEngine.Update();
                foreach (Cue cue in cues)
                {
                    Assert.True(LoopingCues.Contains(cue.Name) ? cue.IsPlaying : cue.IsStopped, cue.Name);
                    cue.Stop(AudioStopOptions.Immediate);
                }
            });
        }
    }
}
