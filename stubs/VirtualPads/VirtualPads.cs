// Stand-in for gamepads, a device these machines do not have. It plugs virtual pads into the SDL that MonoGame
// has loaded (SDL's virtual joysticks, reached through the same library name) and sets their buttons and axes
// every frame from keys the game does not read: digits 1-4 choose the pad that the keys drive, and the other
// pads are let go; 0 lets them all go (to type into the game's text boxes). SDL applies what is set when
// MonoGame pumps its events at the start of the next frame.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace VirtualPads
{
    public class VirtualPadComponent : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)]
        static extern int SDL_JoystickAttachVirtual(int type, int axisCount, int buttonCount, int hatCount);

        [DllImport(Sdl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        /// <summary>
        /// The key of each button, in SDL's game controller order: A, B, X, Y, Back, Guide, Start, left-stick click,
        /// right-stick click, left and right shoulder (None: the game reads no Guide and no left-stick click).
        /// </summary>
        public static readonly Keys[] ButtonKeys =
        {
            Keys.M, Keys.H, Keys.X, Keys.Y, Keys.O, Keys.None, Keys.P, Keys.None, Keys.U, Keys.OemOpenBrackets, Keys.OemCloseBrackets
        };

        /// <summary>
        /// The keys of each axis, in SDL's order: left stick X and Y (down is positive), right stick X and Y, left
        /// and right trigger; the first key pushes it to its low end, the second to its high end.
        /// </summary>
        public static readonly Keys[,] AxisKeys =
        {
            { Keys.J, Keys.L }, { Keys.I, Keys.K }, { Keys.V, Keys.N }, { Keys.G, Keys.B }, { Keys.None, Keys.R }, { Keys.None, Keys.T }
        };

        readonly IntPtr[] pads;

        /// <summary>
        /// The pad that the keys drive (0 is PlayerIndex.One, when no real pad is plugged in), or -1 for none.
        /// </summary>
        public int Selected;

        public VirtualPadComponent(Game game, int count)
            : base(game)
        {
            pads = new IntPtr[count];
        }

        /// <summary>
        /// Plugs the pads in (SDL is up once the game exists): type 1 is a game controller, with 6 axes and 15
        /// buttons. A trigger rests at the low end of its axis.
        /// </summary>
        public override void Initialize()
        {
            for (int i = 0; i < pads.Length; i++)
            {
                pads[i] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
                SDL_JoystickSetVirtualAxis(pads[i], 4, short.MinValue);
                SDL_JoystickSetVirtualAxis(pads[i], 5, short.MinValue);
            }
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.D0))
                Selected = -1;
            for (int i = 0; i < pads.Length; i++)
            {
                if (keys.IsKeyDown(Keys.D1 + i))
                    Selected = i;
            }

            for (int i = 0; i < pads.Length; i++)
            {
                bool driven = i == Selected;
                for (int button = 0; button < ButtonKeys.Length; button++)
                {
                    bool down = driven && ButtonKeys[button] != Keys.None && keys.IsKeyDown(ButtonKeys[button]);
                    SDL_JoystickSetVirtualButton(pads[i], button, (byte)(down ? 1 : 0));
                }
                for (int axis = 0; axis < AxisKeys.GetLength(0); axis++)
                {
                    bool low = driven && AxisKeys[axis, 0] != Keys.None && keys.IsKeyDown(AxisKeys[axis, 0]);
                    bool high = driven && keys.IsKeyDown(AxisKeys[axis, 1]);
                    // A stick rests at 0, a trigger at the low end.
                    short rest = axis < 4 ? (short)0 : short.MinValue;
                    SDL_JoystickSetVirtualAxis(pads[i], axis, high ? short.MaxValue : low ? short.MinValue : rest);
                }
            }
            base.Update(gameTime);
        }
    }
}
