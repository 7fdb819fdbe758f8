/*
 * Runs the four-quadrant player select display. Each of four positions pairs a screen quarter and
 * its title-safe area with a player from the shared collection, a pad-connection flag and its own
 * timer. LoadContent must run first, because it creates the positions, links players, loads
 * textures and builds the camera. Update advances the timers and the idle animation.
 * DrawPlayerPositions draws backgrounds and prompts, then avatars, spinning cars and finally the
 * menu-control marker. RenderAvatarSplash builds a flat avatar portrait that DrawPlayerSplash
 * shows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    class PlayerDisplay
    {
        Texture2D backgroundTexture;
		Texture2D plugTexture;
		Texture2D pressTexture;
		
		/// <summary>
		/// The entries stay null until initPositions fills them during LoadContent, so the counts
		/// and draw methods below need LoadContent to have run.
		/// </summary>
		public PlayerPosition[] positions = new PlayerPosition[4];
		
		GraphicsDevice graphicsDevice;
		Matrix viewProj;
		Matrix view;
		Matrix proj;
		Matrix baseRotation;
		Vector3 camPos = new Vector3(0, -3, 1.5f);
		AvatarAnimation avatarStand;
		
		/// <summary>
		/// Seconds since creation. It drives the lighting wobble and the car spin, where one second
		/// equals one radian of turn.
		/// </summary>
		float tickCount = 0;
		
		Matrix headTranslation = Matrix.CreateTranslation(new Vector3(0, 0, 0.35f));
		
		/// <summary>
		/// Counts joined human players only, so computer-controlled entries are left out.
		/// </summary>
		public int ActiveFighterCount
		{
			get
			{
				int count = 0;
				
				foreach (PlayerPosition pos in positions)
				{
					if (pos.player.inGame && pos.player.controlType.IsHuman) count++;
				}
				
				return count;
			}
		}
		/// <summary>
		/// A subset of ActiveFighterCount, restricted to players in the Ready state; the two counts
		/// are equal when every joined human is ready.
		/// </summary>
		public int ReadyFighterCount
		{
			get
			{
				int count = 0;
				
				foreach (PlayerPosition pos in positions)
				{
					if (pos.player.inGame && pos.player.controlType.IsHuman && pos.player.state == GameState.Ready) count++;
				}
				
				return count;
			}
		}
	
        public PlayerDisplay()
        {
			positions = new PlayerPosition[4];
        }
		
		public void LoadContent(ContentManager content, GraphicsDevice graphics) 
        {
			graphicsDevice = graphics;
			initPositions(graphics.Viewport);
			
			backgroundTexture = content.Load<Texture2D> ("Content/PlayerSelect/Background");
			plugTexture = content.Load<Texture2D> ("Content/PlayerSelect/Plug");
			pressTexture = content.Load<Texture2D> ("Content/PlayerSelect/Press");
			
			avatarStand = new AvatarAnimation(AvatarAnimationPreset.Stand0);
			
			SetupCamera();
		}
		

        public void Update(float deltaTime)
        {
			// Each position's timer grows alongside the shared one. DrawCar uses a position's
			// timer to grow that car in over its first half second.
			tickCount += deltaTime;
			
			for (int i = 0; i < 4;i++)
			{
				PlayerPosition p = positions[i];
				
				p.tickCount+=deltaTime;
			}
			
			// The light position and aniVector live on the shared collection manager, so other
			// code reads them too. aniVector swings between -0.1 and 0.1, about 0.8 times a
			// second.
			GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(2, -10, 15, 1.0f);
			GameStateManagement.ScreenManager.colMan.aniVector = (float)Math.Sin(tickCount * 5) * 0.1f;
			
			// Passing true loops the standing animation, so the avatar idles indefinitely.
			avatarStand.Update(TimeSpan.FromSeconds(deltaTime), true);
		
		}

		
		void initPositions(Viewport v)
		{
			int halfWidth = v.Width / 2;
			int halfHeight = v.Height / 2;
			
			for (int i = 0; i < 4; i++)
			{
				positions[i] = new PlayerPosition();
			}
			
			
			// allArea is the viewport shrunk by the safe margins on every side, and each quarter's
			// safeArea is its overlap with allArea. For a 1280x720 viewport with margins of 64 and
			// 36, the top-left quarter (0,0,640,360) gets the safe area (64,36,576,324).
			Rectangle allArea = new Rectangle(CollectionManager.safeX, CollectionManager.safeY, v.Width - (CollectionManager.safeX * 2), v.Height - (CollectionManager.safeY * 2));
			
			// Quarters run left to right, then top to bottom: 0 top-left, 1 top-right, 2
			// bottom-left, 3 bottom-right. Each is bound to the player at the same index and the
			// pad with the matching number.
			positions[0].viewPort = new Rectangle(0, 0, halfWidth, halfHeight);
			positions[0].safeArea = Rectangle.Intersect(allArea, positions[0].viewPort);
			
			
			positions[0].player = GameStateManagement.ScreenManager.colMan.players.objects[0] as PlayerObject;
			
			positions[0].player.inputIndex = PlayerIndex.One;
			
			
			positions[1].viewPort = new Rectangle(halfWidth, 0, halfWidth, halfHeight);
			positions[1].safeArea = Rectangle.Intersect(allArea, positions[1].viewPort);
			
			positions[1].player = GameStateManagement.ScreenManager.colMan.players.objects[1] as PlayerObject;
			
			positions[1].player.inputIndex = PlayerIndex.Two;
			
			
			positions[2].viewPort = new Rectangle(0, halfHeight, halfWidth, halfHeight);
			positions[2].safeArea = Rectangle.Intersect(allArea, positions[2].viewPort);
			
			positions[2].player = GameStateManagement.ScreenManager.colMan.players.objects[2] as PlayerObject;
			
			positions[2].player.inputIndex = PlayerIndex.Three;
			
			
			positions[3].viewPort = new Rectangle(halfWidth, halfHeight, halfWidth, halfHeight);
			positions[3].safeArea = Rectangle.Intersect(allArea, positions[3].viewPort);
			
			positions[3].player = GameStateManagement.ScreenManager.colMan.players.objects[3] as PlayerObject;
			
			positions[3].player.inputIndex = PlayerIndex.Four;

			// The collection count is forced to its maximum, so all four player objects count as
			// present whether or not anyone has joined.
			GameStateManagement.ScreenManager.colMan.players.count = PlayerCollection.MaxPlayers;
			
			// Every position starts as a pad player marked unplugged, and GetXboxStates then reads
			// the actual connections.
			positions[0].player.controlType = ControlType.XBox;
			positions[0].pluggedIn = false;
			
			positions[1].player.controlType = ControlType.XBox;
			positions[1].pluggedIn = false;
			
			positions[2].player.controlType = ControlType.XBox;
			positions[2].pluggedIn = false;
			
			positions[3].player.controlType = ControlType.XBox;
			positions[3].pluggedIn = false;
			
			GetXboxStates();
			
			foreach (PlayerPosition pos in positions)
			{
				pos.oldGamePadState = new PlayerInput();
			}
		}
		
		public void GetXboxStates()
		{
			positions[0].pluggedIn = GamePad.GetState(positions[0].player.inputIndex).IsConnected;
			positions[1].pluggedIn = GamePad.GetState(positions[1].player.inputIndex).IsConnected;
			positions[2].pluggedIn = GamePad.GetState(positions[2].player.inputIndex).IsConnected;
			
			// Position 3 is polled only while it uses a pad; otherwise its pluggedIn flag keeps
			// its last value.
			if (positions[3].player.controlType == ControlType.XBox)
				positions[3].pluggedIn = GamePad.GetState(positions[3].player.inputIndex).IsConnected;
		}

		public void DrawPlayerPositions(SpriteBatch spriteBatch, Color col, bool drawCar)
		{
			GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(150.0f, -50f, 100f, 1.0f);
			
			spriteBatch.Begin();
			
			foreach (PlayerPosition pos in positions)
			{
				// A joined player's quarter takes that player's colour with col's alpha, so it
				// fades along with everything else; other quarters use col unchanged.
				if (pos.player.inGame)
				{
					Color tc = pos.player.Colour.NewWithAlpha(col.A);
					spriteBatch.Draw(backgroundTexture, pos.viewPort, tc);
				}
				else
				{
					spriteBatch.Draw(backgroundTexture, pos.viewPort, col);
				}
				// Prompts show only on the player select screen. An unplugged quarter shows the
				// plug image, and a connected one shows the press image until a human joins it.
				if (GameStateManagement.ScreenManager.colMan.options.State == GameState.PlayerSelect)
				{
					if (pos.pluggedIn)
					{
						if (!pos.player.inGame || !pos.player.controlType.IsHuman) DrawViewportCenter(spriteBatch, pressTexture, pos.viewPort, col);
					}
					else
					{
						DrawViewportCenter(spriteBatch, plugTexture, pos.viewPort, col);
					}
				}
			}

			spriteBatch.End();
			
			// The 3D avatars and cars are drawn after the first batch ends, so they land on top of
			// the backgrounds.
			DrawPlayerAvatar(spriteBatch, col);
			DrawCar(col);
			
			// Potentially overdraws the avatar.
			graphicsDevice.RasterizerState = RasterizerState.CullNone;
			spriteBatch.Begin();
				
			foreach (PlayerPosition pos in positions)
			{
				if (pos.pluggedIn)
				{
					if (pos.player.inGame && pos.player.controlType.IsHuman)
					{
						// The control marker appears only when the party has more than one human.
						// It goes in the quarter of the player holding menu control, at the
						// bottom-left of its safe area.
						if (GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length > 1
							&& GameStateManagement.ScreenManager.colMan.options.PlayerWithControl == pos.player)
						{
							spriteBatch.Draw(GameStateManagement.ScreenManager.colMan.resultsTable.hasControlTexture,
								new Vector2(pos.safeArea.Left, pos.safeArea.Bottom - GameStateManagement.ScreenManager.colMan.resultsTable.hasControlTexture.Height),
								col
							);
						}
					}
				}
			}
			
			spriteBatch.End();
			
		}
		
		void DrawCar(Color col)
		{
			// The full-screen viewport is saved so it can be restored after each car is drawn into
			// its own quarter.
			Viewport fullScreen = graphicsDevice.Viewport;
			
			GameStateManagement.ScreenManager.colMan.worldLightPosition = new Vector4(15.0f, 10f, 10f, 1.0f);
			
			GameStateManagement.GameplayScreen.SetDeviceRenderState(graphicsDevice);
			// Only depth is cleared, which keeps the sprite backgrounds while each car depth-tests
			// against a fresh buffer.
			graphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
			
			foreach (PlayerPosition pos in positions)
			{
				if (pos.player.inGame && pos.player.controlType.IsHuman && (pos.player.state == GameState.CarSelect || pos.player.state == GameState.Ready))
				{
					
					// The car scales with the fade alpha, so 255 gives about 0.996. During a
					// position's first half second the scale follows its timer instead, so at 0.2
					// seconds the car is drawn at 0.4 size.
					float scale = (float)(col.A) / 256.0f;
					
					if (pos.tickCount < 0.5f)
					{
						scale = pos.tickCount * 2.0f;
					}
					int animNum = 0;
					
					if (pos.player.state == GameState.PostRace && pos.player.lapPosition == 0) animNum = 3;
					else if (pos.player.state == GameState.Complete && pos.player.stats.LastRacePosition == 0) animNum = 3;
					
					
					Matrix wheelWorld = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(tickCount);
					// Body and head are scaled, lifted by the car's body height, then spun about Z
					// by the shared timer. The wheels get the same scale and spin without the
					// lift, so body and wheels turn together.
					baseRotation = Matrix.CreateScale(scale) 
						* Matrix.CreateTranslation(new Vector3(0, 0, CarDetails.List[pos.player.carIndex].bodyHeight))
						* Matrix.CreateRotationZ(tickCount);
					
					pos.player.wheels.UpdateRotations(0f, 0, 0);
					pos.player.wheels.UpdateParentMatrix(wheelWorld);
					
					// Setting the viewport to the position's quarter renders the shared camera
					// view inside that quarter.
					Viewport tempViewPort = graphicsDevice.Viewport;
					tempViewPort.X = pos.viewPort.X;
					tempViewPort.Y = pos.viewPort.Y;
					tempViewPort.Width = pos.viewPort.Width;
					tempViewPort.Height = pos.viewPort.Height;
					graphicsDevice.Viewport = tempViewPort;
					
					headTranslation = Matrix.CreateTranslation(CarDetails.List[pos.player.carIndex].headPos);
					// A head index within the head-model range draws a head model and decoration
					// at the car's head position. Any higher index means the player uses an avatar
					// instead.
					if (pos.player.headIndex < GameStateManagement.ScreenManager.colMan.heads.typeCount)
					{
						Matrix headBaseRotation = headTranslation * baseRotation;
						GameStateManagement.ScreenManager.colMan.heads.DrawModel(graphicsDevice, viewProj, headBaseRotation, 0, pos.player.headIndex, pos.player.maskColour, false, 1f);
						GameStateManagement.ScreenManager.colMan.playerDecoration.DrawModel(GameStateManagement.ScreenManager.colMan.device, viewProj, headBaseRotation, 0, 0, pos.player.maskColour, false, 1f);
					}
					else
					{
						PlayerObject p = pos.player;
						// The avatar bones are set up lazily, the first time an avatar head is
						// drawn.
						if (GameStateManagement.ScreenManager.colMan.players.avatarAnimation == null)
						{
							GameStateManagement.ScreenManager.colMan.players.InitialiseBones();
						}
						
						Matrix headBaseRotation = headTranslation * baseRotation;
						p.Avatar.World = PlayerCollection.GaldalorMatrix * headBaseRotation;
						
						p.Avatar.View = view;
						p.Avatar.Projection = proj;
						p.Avatar.Draw(GameStateManagement.ScreenManager.colMan.players.AvatarCarAnimation);
					}
					GameStateManagement.ScreenManager.colMan.players.DrawModel(graphicsDevice, viewProj, baseRotation, animNum, pos.player.carIndex, pos.player.maskColour, false, 1f);
					
					
					Matrix deco = CarDetails.List[pos.player.carIndex].BoosterBaseMatrix * baseRotation;
					GameStateManagement.ScreenManager.colMan.playerDecoration.DrawModel(graphicsDevice, viewProj, deco, animNum, (int)PlayerDecorationType.Booster, Vector4.One, false, 1f);
					
					
					
					
					// Wheels are tinted black but keep col's alpha, so they fade with the rest of
					// the screen.
					Vector4 wheelCol = col.ToVector4();
					wheelCol.X = 0; wheelCol.Y = 0; wheelCol.Z = 0;
					GameStateManagement.ScreenManager.colMan.wheels.DrawModel(graphicsDevice, viewProj, pos.player.wheels.frontL, 0, 0, wheelCol, false, 1f);
					GameStateManagement.ScreenManager.colMan.wheels.DrawModel(graphicsDevice, viewProj, pos.player.wheels.frontR, 0, 0, wheelCol, false, 1f);
					GameStateManagement.ScreenManager.colMan.wheels.DrawModel(graphicsDevice, viewProj, pos.player.wheels.backL, 0, 0, wheelCol, false, 1f);
					GameStateManagement.ScreenManager.colMan.wheels.DrawModel(graphicsDevice, viewProj, pos.player.wheels.backR, 0, 0, wheelCol, false, 1f);
					
				}
			}
			
			graphicsDevice.Viewport = fullScreen;
		}
		
		
		public void DrawPlayerSplash(SpriteBatch spriteBatch, Color col)
		{
			spriteBatch.Begin();
			
			foreach (PlayerPosition pos in positions)
			{
				if (GameStateManagement.ScreenManager.colMan.options.State == GameState.PlayerSelect)
				{
					if (pos.pluggedIn)
					{
						if (pos.player.inGame && pos.player.controlType.IsHuman)
						{
							// Players with model heads use their prebuilt splash image. Avatar
							// players get a portrait only in car select, and only once
							// RenderAvatarSplash has filled AvatarSplash.
							if (pos.player.headIndex < GameStateManagement.ScreenManager.colMan.heads.typeCount)
							{
								Texture2D drawTex = GameStateManagement.ScreenManager.colMan.players.splashTexs[pos.player.headIndex];
								// The portrait fills the safe area's height at its left edge and
								// keeps its aspect ratio. For example, a 256x512 image in a
								// 324-high safe area is drawn 162 wide.
								int newWidth = (int)((float)pos.safeArea.Height / drawTex.Height * drawTex.Width);
								spriteBatch.Draw(drawTex, new Rectangle(pos.safeArea.X, pos.safeArea.Y, newWidth, pos.safeArea.Height), col);
							}
							else if (pos.player.state == GameState.CarSelect && pos.player.AvatarSplash != null)
							{
								RenderTarget2D drawTex = pos.player.AvatarSplash;
								int newWidth = (int)((float)pos.safeArea.Height / drawTex.Height * drawTex.Width);
								spriteBatch.Draw(drawTex, new Rectangle(pos.safeArea.X, pos.safeArea.Y, newWidth, pos.safeArea.Height), col);
							}
						}
					}
				}
			}

			spriteBatch.End();
		}
		
		public void DrawPlayerAvatar(SpriteBatch spriteBatch, Color col)
		{
			// Draws a live, idling avatar in the quarter of each joined human avatar player who is
			// still on player select. Once they reach car select, the splash and the car take
			// over.
			Viewport fullScreen = GameStateManagement.ScreenManager.colMan.device.Viewport;
		
			foreach (PlayerPosition pos in positions)
			{
				if (GameStateManagement.ScreenManager.colMan.options.State == GameState.PlayerSelect)
				{
					if (pos.pluggedIn)
					{
						if (pos.player.inGame && pos.player.controlType.IsHuman)
						{
							if (pos.player.headIndex < GameStateManagement.ScreenManager.colMan.heads.typeCount)
							{
							}
							else if (pos.player.state == GameState.PlayerSelect)
							{
								Viewport tempViewPort = graphicsDevice.Viewport;
								tempViewPort.X = pos.viewPort.X;
								tempViewPort.Y = pos.viewPort.Y;
								tempViewPort.Width = pos.viewPort.Width;
								tempViewPort.Height = pos.viewPort.Height;
								graphicsDevice.Viewport = tempViewPort;
								
								// The avatar is scaled by 2, tipped 100 degrees about X and turned
								// 180 degrees about Z for the Z-up camera. It is then moved one
								// unit along -X, which is to the left in this camera's view.
								pos.player.Avatar.World = Matrix.CreateScale(2.0f) 
									* Matrix.CreateRotationX(MathHelper.ToRadians(100.0f))
									* Matrix.CreateRotationZ(MathHelper.ToRadians(180f))
									* Matrix.CreateTranslation(new Vector3(-1.0f, 0f, -2f));
								pos.player.Avatar.View = view;
								pos.player.Avatar.Projection = proj;
								pos.player.Avatar.Draw(avatarStand);
								
								// The viewport is restored after each avatar, so the next quarter
								// and later sprite drawing start from the full screen.
								GameStateManagement.ScreenManager.colMan.device.Viewport = fullScreen;
							}
						}
					}
				}
			}
		}
		
		public void DrawViewportCenter(SpriteBatch spriteBatch, Texture2D tex, Rectangle viewPort, Color col)
		{
			// Example: a quarter at (640,0,640,360) has its centre at (960,180), so a 200x100
			// texture is drawn with its corner at (860,130).
			int centerXOffset = viewPort.X + (viewPort.Width / 2);
			int centerYOffset = viewPort.Y + (viewPort.Height / 2);
			
			Vector2 texCenter = new Vector2(centerXOffset - tex.Width / 2, centerYOffset - tex.Height / 2);
			spriteBatch.Draw(tex, texCenter, col);
		}
		
		void SetupCamera()
		{
			// The aspect ratio comes from the full screen, which also fits the quarter viewports
			// because halving both sides keeps the ratio.
			float aspectRatio = (float)GameStateManagement.ScreenManager.colMan.device.Viewport.Width / GameStateManagement.ScreenManager.colMan.device.Viewport.Height;
            float fieldOfView = MathHelper.Pi / 4;
            float nearClipPlane = 1;
            float farClipPlane = 100;						
			
			// The camera sits 3 units back and 1.5 units up, looks at a point 0.25 above the
			// origin, and treats Z as up.
			view = Matrix.CreateLookAt(camPos, new Vector3(0,0,0.25f), Vector3.UnitZ);
            proj = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearClipPlane, farClipPlane);
			// viewProj feeds the model draws, while avatars take view and proj separately.
			viewProj = view * proj;
		}

		
		internal void RenderAvatarSplash(PlayerObject playerObject)
        {			
			PresentationParameters pp = graphicsDevice.PresentationParameters;
			// The target is a quarter of the back buffer's height wide and half its height high.
			// This 1:2 shape matches the 0.5 aspect of the projection below; a 720-high back
			// buffer gives 180x360.
			int target2DWidth = pp.BackBufferHeight / 4;
			int target2DHeight = pp.BackBufferHeight / 2;
			SurfaceFormat target2DFormat = pp.BackBufferFormat;
			
							
            playerObject.AvatarSplash = new RenderTarget2D(graphicsDevice, target2DWidth, target2DHeight, false, target2DFormat, pp.DepthStencilFormat, 0, RenderTargetUsage.PreserveContents);
            graphicsDevice.SetRenderTarget(playerObject.AvatarSplash);
			// Clearing to fully transparent black means that only the avatar shows when the
			// portrait is drawn over a quarter background.
			graphicsDevice.Clear(new Color(0,0,0,0));
			
			// Uses the same pose as the live avatar, but centred, without the one-unit sideways
			// shift.
			playerObject.Avatar.World = Matrix.CreateScale(2.0f) 
				* Matrix.CreateRotationX(MathHelper.ToRadians(100.0f))
				* Matrix.CreateRotationZ(MathHelper.ToRadians(180f))
				* Matrix.CreateTranslation(new Vector3(0, 0, -2f));


			playerObject.Avatar.View = view;
			playerObject.Avatar.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi / 4, 0.5f, 1, 100);
			playerObject.Avatar.Draw(avatarStand);
			
			// Drawing returns to the back buffer, so later draws reach the screen.
			graphicsDevice.SetRenderTarget(null);
        }
	}
}
