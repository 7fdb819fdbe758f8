// Stand-in for Microsoft's XACT build tool (XactBld), which cannot be had here, and for the game's XACT project,
// which is missing: writes the three files that MonoGame's AudioEngine, WaveBank and SoundBank read into
// <output folder>/Content/XBoxSounds. The sound art is missing too, so every cue plays its own few milliseconds of
// silent 16-bit PCM; music and loops repeat it for ever. Usage: XactWriter <game output folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace XactWriter
{
    static class Program
    {
        /// <summary>Cues in the Music category; they loop.</summary>
        static readonly string[] MusicCues = { "MenuMusic", "IntroMusic", "TrackDefaultMusic" };

        /// <summary>Sound effects that loop until stopped.</summary>
        static readonly string[] LoopCues = { "PlayerEngine", "SkidRepeat", "RocketRepeat" };

        /// <summary>One-shot sound effects: the SoundCue enum's names, then those played by name.</summary>
        static readonly string[] EffectCues =
        {
            "PickupCoin", "Pickup", "PickupTruffle", "ShootRocket", "ExplodePrimary", "JumpPad", "BoostPad",
            "PitRepair", "ItemPickup", "ColourCount", "ChargeBoost", "ShootMine", "ShootEMD", "Shoot50Cal",
            "FallOut", "FallOut2", "PlayerEjectWarning", "Bump", "TruffleTransfer",
            "PodiumRace", "PodiumComp", "RaceStart", "RaceLap", "RaceLastLap", "RaceFinish", "MenuMove",
            "MenuSelect", "ShopFail", "ShopSuccess", "DropAward", "ExplodeSecondary", "Penalty", "WinnerTakesItAll",
            "Car0Select", "Car1Select", "Car2Select",
            "D0No", "D1No", "D2No", "D3No", "D4No", "D5No", "D6No", "D7No", "D8No"
        };

        /// <summary>Cues whose pitch follows the cue variable Pitch.</summary>
        static readonly string[] PitchedCues = { "PlayerEngine", "SkidRepeat", "ColourCount" };

        static readonly string[] Categories = { "Global", "Default", "Music" };
        const ushort DefaultCategory = 1, MusicCategory = 2;

        const string WaveBankName = "Wave Bank", SoundBankName = "Sound Bank";
        const int SampleRate = 44100, WaveSamples = 441;    // 10 ms, mono
        const byte ZeroDecibels = 180;                       // XACT's volume byte for 0 dB
        const byte LoopForever = 255;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: XactWriter <game output folder>");
                return 1;
            }
            string dir = Path.Combine(args[0], "Content", "XBoxSounds");
            Directory.CreateDirectory(dir);
            string[] cues = MusicCues.Concat(LoopCues).Concat(EffectCues).ToArray();

            uint pitchCurveOffset;
            File.WriteAllBytes(Path.Combine(dir, "DrasaZoSounds.xgs"), Settings(out pitchCurveOffset));
            File.WriteAllBytes(Path.Combine(dir, WaveBankName + ".xwb"), WaveBank(cues.Length));
            File.WriteAllBytes(Path.Combine(dir, SoundBankName + ".xsb"), SoundBank(cues, pitchCurveOffset));
            return 0;
        }

        /// <summary>
        /// The global settings (.xgs): the categories, the cue-instance variables Distance and OrientationAngle
        /// that Cue.Apply3D sets and the public Pitch (0 to 1), and one RPC curve from Pitch to pitch.
        /// </summary>
        static byte[] Settings(out uint pitchCurveOffset)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46);                  // tool version
            w.Write((ushort)42);                  // format version
            w.Write((ushort)0);                   // crc, not checked
            w.Write(0L);                          // last modified
            w.Write((byte)1);                     // platform: Windows
            w.Write((ushort)Categories.Length);
            w.Write((ushort)3);                   // variables
            w.Write(0);                           // two unknown shorts
            w.Write((ushort)1);                   // RPC curves
            w.Write((ushort)0);                   // DSP presets: no reverb
            w.Write((ushort)0);                   // DSP parameters
            long offsets = w.BaseStream.Position; // categories, variables, 4 index tables (none), category names,
            for (int i = 0; i < 11; i++)          // variable names, RPC curves, DSP presets, DSP parameters
            {
                w.Write(0u);
            }

            Patch(w, offsets, w.BaseStream.Position);
            foreach (string category in Categories)
            {
                w.Write((byte)255);               // no instance limit
                w.Write((ushort)0);               // fade in, ms
                w.Write((ushort)0);               // fade out, ms
                w.Write((byte)0);                 // crossfade type and limit behaviour
                w.Write((ushort)(category == "Global" ? 0xFFFF : 0)); // parent
                w.Write(ZeroDecibels);
                w.Write((byte)(category == "Music" ? 3 : 2)); // public, and background music
            }

            // Flags: 1 public, 4 per cue instance, 8 reserved by XACT.
            Patch(w, offsets + 4, w.BaseStream.Position);
            WriteVariable(w, 13, 0, 0, 1000000);  // Distance
            WriteVariable(w, 13, 0, 0, 180);      // OrientationAngle
            WriteVariable(w, 5, 1, 0, 1);         // Pitch

            pitchCurveOffset = (uint)w.BaseStream.Position;
            Patch(w, offsets + 32, w.BaseStream.Position);
            w.Write((ushort)2);                   // variable: Pitch
            w.Write((byte)2);                     // points
            w.Write((ushort)1);                   // parameter: pitch, 1000 = one octave
            WritePoint(w, 0, -1000);
            WritePoint(w, 1, 0);

            Patch(w, offsets + 24, w.BaseStream.Position);
            WriteNames(w, Categories);
            Patch(w, offsets + 28, w.BaseStream.Position);
            WriteNames(w, new[] { "Distance", "OrientationAngle", "Pitch" });
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// The in-memory wave bank (.xwb, version 46): one silent mono 16-bit PCM wave per cue, in cue order.
        /// </summary>
        static byte[] WaveBank(int waveCount)
        {
            const int headerSize = 12 + 5 * 8, bankDataSize = 96, entrySize = 24, waveBytes = WaveSamples * 2;
            int entriesOffset = headerSize + bankDataSize, dataOffset = entriesOffset + waveCount * entrySize;
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);                          // version
            w.Write(44);                          // header version
            WriteSegment(w, headerSize, bankDataSize);
            WriteSegment(w, entriesOffset, waveCount * entrySize);
            WriteSegment(w, 0, 0);                // seek tables
            WriteSegment(w, 0, 0);                // entry names
            WriteSegment(w, dataOffset, waveCount * waveBytes);

            w.Write(0);                           // flags: in memory, no names
            w.Write(waveCount);
            WriteFixedName(w, WaveBankName);
            w.Write(entrySize);
            w.Write(0);                           // entry name size
            w.Write(4);                           // alignment
            w.Write(0);                           // compact format, unused
            w.Write(0L);                          // build time

            // Format: codec PCM (bits 0-1), channels (2-4), rate (5-22), block align (23-30), 16-bit (31).
            int format = (1 << 2) | (SampleRate << 5) | (2 << 23) | (1 << 31);
            for (int i = 0; i < waveCount; i++)
            {
                w.Write(WaveSamples << 4);        // duration in samples, flags
                w.Write(format);
                w.Write(i * waveBytes);           // play region offset and length
                w.Write(waveBytes);
                w.Write(0);                       // loop region: none
                w.Write(0);
            }
            w.Write(new byte[waveCount * waveBytes]);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// The sound bank (.xsb, format 43): one simple cue per name, each with a complex sound of one clip
        /// whose one event plays wave i of the wave bank, looping for ever for music and loops.
        /// </summary>
        static byte[] SoundBank(string[] cues, uint pitchCurveOffset)
        {
            byte[] names = Encoding.ASCII.GetBytes(string.Concat(cues.Select(c => c + "\0")));
            var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46);                  // tool version
            w.Write((ushort)43);                  // format version
            w.Write((ushort)0);                   // crc, not checked
            w.Write(0L);                          // last modified
            w.Write((byte)1);                     // platform: Windows
            w.Write((ushort)cues.Length);         // simple cues
            w.Write((ushort)0);                   // complex cues
            w.Write((ushort)0);
            w.Write((ushort)cues.Length);         // all cues
            w.Write((byte)1);                     // wave banks
            w.Write((ushort)cues.Length);         // sounds
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            long offsets = w.BaseStream.Position; // simple cues, complex cues, cue names, -, variation tables, -,
            for (int i = 0; i < 10; i++)          // wave bank names, cue name hash table and values, sounds
            {
                w.Write(0u);
            }
            WriteFixedName(w, SoundBankName);

            Patch(w, offsets + 24, w.BaseStream.Position);
            WriteFixedName(w, WaveBankName);
            Patch(w, offsets + 8, w.BaseStream.Position);
            w.Write(names);

            Patch(w, offsets, w.BaseStream.Position);
            long cueTable = w.BaseStream.Position;
            foreach (string cue in cues)
            {
                w.Write((byte)0);                 // flags
                w.Write(0u);                      // sound offset
            }

            Patch(w, offsets + 36, w.BaseStream.Position);
            for (int i = 0; i < cues.Length; i++)
            {
                Patch(w, cueTable + i * 5 + 1, w.BaseStream.Position);
                bool music = MusicCues.Contains(cues[i]);
                bool pitched = PitchedCues.Contains(cues[i]);
                bool loops = music || LoopCues.Contains(cues[i]);
                w.Write((byte)(pitched ? 3 : 1)); // complex, with RPC curves
                w.Write(music ? MusicCategory : DefaultCategory);
                w.Write(ZeroDecibels);
                w.Write((short)0);                // pitch
                w.Write((byte)0);                 // priority
                w.Write((ushort)(pitched ? 43 : 36)); // length of this sound
                w.Write((byte)1);                 // clips
                if (pitched)
                {
                    w.Write((ushort)7);           // length of the RPC block
                    w.Write((byte)1);
                    w.Write(pitchCurveOffset);
                }

                w.Write(ZeroDecibels);            // clip volume
                w.Write((uint)(w.BaseStream.Position + 8)); // its events, just after
                w.Write((ushort)0);               // no filter
                w.Write((ushort)0);

                w.Write((byte)1);                 // events
                w.Write(1u);                      // play wave, at 0 ms
                w.Write((ushort)0);               // random offset
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((ushort)i);               // track
                w.Write((byte)0);                 // wave bank
                w.Write(loops ? LoopForever : (byte)0);
                w.Write((ushort)0);               // pan angle and arc
                w.Write((ushort)0);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static void WriteVariable(BinaryWriter w, byte flags, float init, float min, float max)
        {
            w.Write(flags);
            w.Write(init);
            w.Write(min);
            w.Write(max);
        }

        static void WritePoint(BinaryWriter w, float position, float value)
        {
            w.Write(position);
            w.Write(value);
            w.Write((byte)0);                     // linear
        }

        static void WriteSegment(BinaryWriter w, int offset, int length)
        {
            w.Write(offset);
            w.Write(length);
        }

        static void WriteNames(BinaryWriter w, IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                w.Write(Encoding.ASCII.GetBytes(name + "\0"));
            }
        }

        /// <summary>A bank name in a zero-padded 64-byte field.</summary>
        static void WriteFixedName(BinaryWriter w, string name)
        {
            var field = new byte[64];
            Encoding.ASCII.GetBytes(name, 0, name.Length, field, 0);
            w.Write(field);
        }

        /// <summary>Writes an offset at an earlier position, once the section it points to has been reached.</summary>
        static void Patch(BinaryWriter w, long at, long value)
        {
            long end = w.BaseStream.Position;
            w.BaseStream.Position = at;
            w.Write((uint)value);
            w.BaseStream.Position = end;
        }
    }
}
