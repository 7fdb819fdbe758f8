/*
 * Turns each player's control source into a PlayerInput every frame. GetInput picks a source from
 * the player's ControlType and race state, then hands off to one of these: keyboard readers, an
 * Xbox pad converter, the recorded track ghost, the neural AI, or a simple rule that steers toward
 * the next lap marker. Each reader builds a new PlayerInput instead of editing the previous one.
 * Ghost players are also tinted here: half-transparent white when a recorded lap exists, fully
 * transparent and hidden when none does. The static keyboard and mouse readers need no instance
 * and read the current keyboard state directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.Physics;


namespace DrasaZo
{
    public class Controls
    {
        /// <summary>
        /// Running total of elapsed seconds. Only Update adds to it.
        /// </summary>
        float tickCount = 0f;

        /// <summary>
        /// Mask colour with zero alpha. It makes a ghost car and its wheels invisible when no lap
        /// has been recorded.
        /// </summary>
        Vector4 clear = new Vector4(0f, 0f, 0f, 0f); 
        /// <summary>
        /// White at half alpha, applied to a ghost car and its wheels while it replays a recorded
        /// lap.
        /// </summary>
        Vector4 ghost = new Vector4(1f, 1f, 1f, 0.5f); 

        public Controls()
        {         
        }

        public void Update(float deltaTime)
        {
            tickCount += deltaTime;
        }

        /// <summary>
        /// Overload that lets the game state decide: it passes overrideGameState as false, so a
        /// finished player switches to ghost replay.
        /// </summary>
        public PlayerInput GetInput(float deltaTime, ControlType controlType, PlayerIndex playerIndex, PlayerObject player)
        {
            return GetInput(deltaTime, controlType, playerIndex, player, false);
        }

        /// <summary>
        /// The ghost-replay test runs before any controlType test, so it wins over every other
        /// type, Keys and XBox included. Types with no branch, and a Ghost with no lap data, fall
        /// through to an unmodified new PlayerInput.
        /// </summary>
        public PlayerInput GetInput(float deltaTime, ControlType controlType, PlayerIndex playerIndex, PlayerObject player, bool overrideGameState)
        {
            // A player whose state is Finished or above takes replayed ghost inputs unless
            // overrideGameState is set.
            if (controlType == ControlType.GhostBasedAI || ((overrideGameState == false) && (player.state >= GameState.Finished)))
            {
                return GameStateManagement.ScreenManager.colMan.trackGhost.data.GetInputs(deltaTime, player);
            }
            else if (controlType == ControlType.Keys)
            {
                return GetPlayerKeysOnly();
            }
            else if (controlType == ControlType.XBox)
            {
                return GetXBoxPad(playerIndex);
            }
            else if(controlType == ControlType.Ghost)
            {
                // Replay needs recorded lap points. With none, the ghost is hidden and made
                // transparent, and the method falls through to the empty input at the end.
                if(GameStateManagement.ScreenManager.colMan.trackGhost.data.LapData.Count > 0)
                {
                    player.onTrack = true;
                    player.maskColour = ghost;
                    player.wheels.maskColour = ghost;
                  
                    return GameStateManagement.ScreenManager.colMan.trackGhost.data.GetInputs(deltaTime, player);
                }
                else
                {
                    player.IsVisible = false;
                    player.maskColour = clear;
                    player.wheels.maskColour = clear;   
                }               
            }
            else if (controlType == ControlType.NNet)
            {
                return AIRacers.GetAIInput(player);
            }
            else if (controlType == ControlType.StateMachine)
            {
                return GetStateMachineOutput(player);
            }

            return new PlayerInput();
        }

        /// <summary>
        /// Minimal autopilot: it steers at full lock toward the player's next lap marker with
        /// throttle fixed at 0.8. tX is only ever 1 or -1, never 0.
        /// </summary>
        private PlayerInput GetStateMachineOutput(PlayerObject player)
        {
            PlayerInput p = new PlayerInput();

            var pOrigin = new Vector2(player.x, player.y);
            var pDestination = new Vector2(player.nextLapMarker.x, player.nextLapMarker.y);

            var angle = PooMath.AngleTo(player.rotZ, pOrigin, pDestination);

            // When rotZ equals the angle from PooMath.AngleTo, the else branch runs and tX becomes
            // -1.
            if (player.rotZ > angle)
            {
                p.tX = 1f;
            }
            else
            {
                p.tX = -1f;
            }

            p.tY = 0.8f;
           
            return p;
        }

        /// <summary>
        /// Reads only the keyboard; colMan is not read. Arrows or WASD set the four direction
        /// flags. tX is -1 for left and 1 for right, and left wins when both are held. shoot1 is
        /// forced true on every call.
        /// </summary>
        public static PlayerInput GetPlayerMousePointer(ref CollectionManager colMan)
        {
            KeyboardState curState = Keyboard.GetState();
            //return value
            PlayerInput p = new PlayerInput();

            p.up = curState.IsKeyDown(Keys.Up) || curState.IsKeyDown(Keys.W);
            p.down = curState.IsKeyDown(Keys.Down) || curState.IsKeyDown(Keys.S);
            p.left = curState.IsKeyDown(Keys.Left) || curState.IsKeyDown(Keys.A);
            p.right = curState.IsKeyDown(Keys.Right) || curState.IsKeyDown(Keys.D);
            p.tX = 0f;
            if (p.left)
            {
                p.tX = -1f;
            }
            else if (p.right)
            {
                p.tX = 1f;
            }

            p.shoot1 = true;

            p.pluggedIn = true;

            return p;
        }

        /// <summary>
        /// Sets the same direction flags as the pointer reader, but tX and tY are fixed at -1
        /// whatever keys are held, and shoot1 is left unset.
        /// </summary>
        public static PlayerInput GetPlayerMouseRotate(ref CollectionManager colMan)
        {
            KeyboardState curState = Keyboard.GetState();
            //return value
            PlayerInput p = new PlayerInput();

            p.up = curState.IsKeyDown(Keys.Up) || curState.IsKeyDown(Keys.W);
            p.down = curState.IsKeyDown(Keys.Down) || curState.IsKeyDown(Keys.S);
            p.left = curState.IsKeyDown(Keys.Left) || curState.IsKeyDown(Keys.A);
            p.right = curState.IsKeyDown(Keys.Right) || curState.IsKeyDown(Keys.D);
            p.tX = -1f;
            p.tY = -1f;

            p.pluggedIn = true;

            return p;
        }

        /// <summary>
        /// Copies the collection manager's sSpaceX and sSpaceY straight into tX and tY. No
        /// direction or fire flags are set, although the keyboard state is read.
        /// </summary>
        public static PlayerInput GetPlayerMouseOnly(ref CollectionManager colMan)
        {
            KeyboardState curState = Keyboard.GetState();
            //return value
            PlayerInput p = new PlayerInput();

            p.tX = colMan.sSpaceX;
            p.tY = colMan.sSpaceY;

            p.pluggedIn = true;

            return p;
        }

        /// <summary>
        /// Arrow keys drive both the direction flags and the analogue axes, with left beating right
        /// and up beating down, so Left+Right gives tX -1. WASD drive the right stick. Several keys
        /// set two things at once: W sets shoot1 and rightStick.Y 1; LeftControl sets shoot1 and
        /// forward; S, A and D pair shoot2, shiftLeft and shiftRight with right stick values.
        /// </summary>
        public static PlayerInput GetPlayerKeysOnly()
        {
            KeyboardState curState = Keyboard.GetState();
            //return value
            PlayerInput p = new PlayerInput();

            p.up = curState.IsKeyDown(Keys.Up);
            p.down = curState.IsKeyDown(Keys.Down);
            p.left = curState.IsKeyDown(Keys.Left);
            p.right = curState.IsKeyDown(Keys.Right);

            p.tX = 0f;
            if (p.left)
            {
                p.tX = -1f;
            }
            else if (p.right)
            {
                p.tX = 1f;
            }

            p.tY = 0f;
            if (p.up)
            {
                p.tY = 1f;
            }
            else if (p.down)
            {
                p.tY = -1f;
            }

            // The left stick mirrors tX and tY, so code reading the stick and code reading tX/tY
            // get the same value from the arrows.
            p.leftStick = new Vector2(p.tX, p.tY);
            // The right stick starts at zero and the WASD checks below each write one component.
            // Holding A and D together leaves X at 1, because D is checked last.
            p.rightStick = new Vector2(0f, 0f);

            if (curState.IsKeyDown(Keys.LeftControl) || curState.IsKeyDown(Keys.W))
            {
                p.shoot1 = true;
            }

            if (curState.IsKeyDown(Keys.LeftControl) || curState.IsKeyDown(Keys.Enter))
            {
                p.forward = true;
            }

            if (curState.IsKeyDown(Keys.Escape))
            {
                p.back = true;
            }

            if (curState.IsKeyDown(Keys.W))
            {
                p.rightStick.Y = 1f;
            }

            if (curState.IsKeyDown(Keys.S))
            {
                p.shoot2 = true;
                p.rightStick.Y = -1f;
            }

            if (curState.IsKeyDown(Keys.A))
            {
                p.shiftLeft = true;
                p.rightStick.X = -1f;
            }

            if (curState.IsKeyDown(Keys.D))
            {
                p.shiftRight = true;
                p.rightStick.X = 1f;
            }

            if (curState.IsKeyDown(Keys.Q))
            {
                p.shoot3 = true;
            }

            if (curState.IsKeyDown(Keys.E))
            {
                p.shoot4 = true;
            }

            if (curState.IsKeyDown(Keys.F))
            {
                p.shoot5 = true;
            }


            // The keyboard always reports itself as connected.
            p.pluggedIn = true;

            return p;
        }

        /// <summary>
        /// A disconnected pad yields an empty input with pluggedIn false, so callers can tell a
        /// missing pad from an idle one.
        /// </summary>
        private PlayerInput GetXBoxPad(PlayerIndex playerIndex)
        {
            //return value
            PlayerInput p = new PlayerInput();

            GamePadState curState = GamePad.GetState(playerIndex);

            if (curState.IsConnected)
            {
                p = ConvertGamePadState(curState);
            }

            p.pluggedIn = curState.IsConnected;

            return p;
        }

        /// <summary>
        /// The right trigger is throttle and the left trigger brakes or reverses, both through tY.
        /// Left stick X steers, and the direction flags use a 0.5 threshold on either stick. With
        /// both triggers held, tY comes from the right trigger alone and shoot3 is set; for
        /// example, right 0.6 and left 0.3 give tY 0.6 with shoot3 true.
        /// </summary>
        private PlayerInput ConvertGamePadState(GamePadState curState)
        {
            //return value
            PlayerInput p = new PlayerInput();

            p.tX = curState.ThumbSticks.Left.X;
            p.tY = 0f;
            if (curState.Triggers.Right > 0f)
            {
                p.tY = curState.Triggers.Right;

                if (curState.Triggers.Left > 0f)
                {
                    p.shoot3 = true;
                }
            }
            else if (curState.Triggers.Left > 0f)
            {
                p.tY = -curState.Triggers.Left;
            }

            //do virtual movement control stick
            var temp = new Vector2(curState.ThumbSticks.Left.X, curState.ThumbSticks.Left.Y);
            // Doubling then clamping makes the virtual stick reach full deflection at half travel:
            // X 0.3 becomes 0.6, and X 0.7 becomes 1.4, which clamps to 1.
            temp *= 2.0f;
            p.leftStick = Vector2.Clamp(temp, -Vector2.One, Vector2.One);
            p.rightStick = curState.ThumbSticks.Right;


            if (curState.ThumbSticks.Left.X > 0.5f || curState.ThumbSticks.Right.X > 0.5f)
            {
                p.right = true;
            }
            if (curState.ThumbSticks.Left.X < -0.5f || curState.ThumbSticks.Right.X < -0.5f)
            {
                p.left = true;
            }

            if (curState.ThumbSticks.Left.Y < -0.5f || curState.ThumbSticks.Right.Y < -0.5f)
            {
                p.down = true;
            }
            if (curState.ThumbSticks.Left.Y > 0.5f || curState.ThumbSticks.Right.Y > 0.5f)
            {
                p.up = true;
            }

            // The right stick also works as a fire stick: up gives shoot1, down gives shoot2 and
            // sideways gives a shift, on top of the face buttons.
            if (curState.Buttons.Y == ButtonState.Pressed || curState.ThumbSticks.Right.Y > 0.5f)
            {
                p.shoot1 = true;
            }
            if (curState.Buttons.A == ButtonState.Pressed ||  curState.ThumbSticks.Right.Y < -0.5f)
            {
                p.shoot2 = true;
            }
            if (curState.ThumbSticks.Right.X > 0.5f)
            {
                p.shiftRight = true;
            }
            if (curState.ThumbSticks.Right.X < -0.5f)
            {
                p.shiftLeft = true;
            }

            if (curState.Buttons.B == ButtonState.Pressed || curState.Buttons.LeftShoulder == ButtonState.Pressed)
            {
                p.shoot3 = true;
            }
            // shoot4 needs both shoulders held together; the left shoulder alone already gives
            // shoot3 above.
            if (curState.Buttons.LeftShoulder == ButtonState.Pressed && curState.Buttons.RightShoulder == ButtonState.Pressed)
            {
                p.shoot4 = true;
            }

            if (curState.Buttons.X == ButtonState.Pressed || curState.Buttons.RightStick == ButtonState.Pressed)
            {
                p.shoot5 = true;
            }


            // Any positive tY, meaning any right trigger pull, sets forward as well as the listed
            // buttons.
            if (curState.Buttons.X == ButtonState.Pressed || curState.Buttons.A == ButtonState.Pressed || curState.Buttons.RightShoulder == ButtonState.Pressed || p.tY > 0f)
            {
                p.forward = true;
            }

            if (curState.Buttons.B == ButtonState.Pressed || curState.Buttons.Y == ButtonState.Pressed)
            {
                p.back = true;
            }

            // The D-pad's role depends on game state. Outside Race it acts as a digital stick and
            // forces leftStick components to full deflection. In Race it fires and shifts instead,
            // so steering comes only from the sticks.
            if (GameStateManagement.ScreenManager.colMan.options.State != GameState.Race)
            {
                if (curState.DPad.Up == ButtonState.Pressed)
                {
                    p.leftStick.Y = 1f;
                    p.up = true;
                }
                if (curState.DPad.Down == ButtonState.Pressed)
                {
                    p.leftStick.Y = -1f;
                    p.down = true;
                }
                if (curState.DPad.Left == ButtonState.Pressed)
                {
                    p.leftStick.X = -1f;
                    p.left = true;
                }
                if (curState.DPad.Right == ButtonState.Pressed)
                {
                    p.leftStick.X = 1f;
                    p.right = true;
                }
            }
            else
            {
                if (curState.DPad.Up == ButtonState.Pressed)
                {
                    p.shoot1 = true;
                }
                if (curState.DPad.Down == ButtonState.Pressed)
                {
                    p.shoot2 = true;
                }
                if (curState.DPad.Left == ButtonState.Pressed)
                {
                    p.shiftLeft = true;
                }
                if (curState.DPad.Right == ButtonState.Pressed)
                {
                    p.shiftRight = true;
                }
            }



            return p;
        }

        public static int numPOVs = 0;

        /// <summary>
        /// Uses a 0.25 threshold. The left stick or D-pad set the direction flags. A, X, the left
        /// shoulder or the left trigger set shoot1, while B, Y, the right shoulder or the right
        /// trigger set shoot2. No analogue axes are filled in, and colMan is not read.
        /// </summary>
        private PlayerInput ConvertGamePadStateDigital(GamePadState curState, ref CollectionManager colMan)
        {
            //return value
            PlayerInput p = new PlayerInput();

            if (curState.ThumbSticks.Left.X > 0.25f) { p.right = true; } else { p.right = false; }
            if (curState.ThumbSticks.Left.X < -0.25f) { p.left = true; } else { p.left = false; }
            if (curState.ThumbSticks.Left.Y < -0.25f) { p.down = true; } else { p.down = false; }
            if (curState.ThumbSticks.Left.Y > 0.25f) { p.up = true; } else { p.up = false; }

            if (curState.DPad.Up == ButtonState.Pressed)
            {
                p.up = true;
            }
            if (curState.DPad.Down == ButtonState.Pressed)
            {
                p.down = true;
            }
            if (curState.DPad.Left == ButtonState.Pressed)
            {
                p.left = true;
            }
            if (curState.DPad.Right == ButtonState.Pressed)
            {
                p.right = true;
            }

            p.shoot2 = false;

            if (curState.Buttons.A == ButtonState.Pressed)
            {
                p.shoot1 = true;
            }
            if (curState.Buttons.B == ButtonState.Pressed || curState.Buttons.Y == ButtonState.Pressed || curState.Buttons.RightShoulder == ButtonState.Pressed || curState.Triggers.Right > 0.25f)
            {
                p.shoot2 = true;
            }

            if (curState.Buttons.X == ButtonState.Pressed)
            {
                p.shoot1 = true;
            }
            if (curState.Buttons.LeftShoulder == ButtonState.Pressed)
            {
                p.shoot1 = true;
            }
            if (curState.Triggers.Left > 0.25f)
            {
                p.shoot1 = true;
            }

            return p;
        }

    }
}
