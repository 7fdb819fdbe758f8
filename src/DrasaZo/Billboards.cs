/*
 * Billboards keeps up to 100 sprite or text markers in a fixed array and draws them at world
 * positions through a SpriteBatch that renders with a BasicEffect. BillBoardObject works out its
 * source rectangle and pixel origin when it is built, from the shared sprite sheet and the Origins
 * table. Callers Reset, Add items, then call Draw, which draws sprites once per in-party human
 * player viewport, or DrawEdit, which draws each item's Text with the single edit view.
 * LoadContent must run before either draw method and before any frame-based BillBoardObject is
 * built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace DrasaZo
{
    public struct BillBoardObject
    {
        public Vector3 Pos;
        public Vector2 Origin;
        public Rectangle SrcRect;
        public BillBoardFrame Frame;
        public float Scale;
        public string Text;

        /// <summary>
        /// Reads the frame's rectangle from colMan.billBoards' sheet, so that instance must already
        /// have run LoadContent. The Origins entry is a fraction of the rectangle: a 64×32 frame
        /// with (0.5, 1) gets origin (32, 32), its bottom centre, so the sprite stands on Pos.
        /// </summary>
        public BillBoardObject(Vector3 pos,BillBoardFrame frame,float scale)
        {
            this.Pos = pos;
            this.Frame = frame;
            this.Scale = scale;
            SrcRect = GameStateManagement.ScreenManager.colMan.billBoards._sprites.SourceRectangle((int)frame);
            Vector2 origin = Billboards.Origins[(int)frame];
            this.Origin = new Vector2(SrcRect.Width * origin.X,
                                      SrcRect.Height * origin.Y);
            
            this.Text = "";
        }
        /// <summary>
        /// Text markers have no sprite: an empty rectangle, a zero origin and Scale 10, which the
        /// draw methods turn into a draw scale of 0.1.
        /// </summary>
        public BillBoardObject(Vector3 pos,string text)
        {
            this.Pos = pos;
            this.Frame = BillBoardFrame.Pos1;
            this.Scale = 10;
            SrcRect = Rectangle.Empty;
            Origin = Vector2.Zero;
            this.Text = text;
        }
    }

    public class Billboards
    {

        /// <summary>
        /// Indexed by (int)BillBoardFrame. The first eight frames anchor at bottom centre and the
        /// remaining sixteen at bottom left.
        /// </summary>
        public static Vector2[] Origins = new Vector2[]{
            new Vector2(0.5f,1),
            new Vector2(0.5f,1),
            new Vector2(0.5f,1),
            new Vector2(0.5f,1),
            new Vector2(0.5f,1),
            new Vector2(0.5f,1),
            new Vector2(0.5f,1),
            new Vector2(0.5f, 1),

            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1),
            new Vector2(0,1)};

        BillBoardObject[] items = new BillBoardObject[100];
        int count = 0;

        public SpriteSheet _sprites;

        private GraphicsDevice _device;
        private SpriteBatch spriteBatch;
        private BasicEffect basicEffect;

        public Billboards(GraphicsDevice device)
        {
            _device = device;
        }
        public void LoadContent(ContentManager content)
        {
            this.spriteBatch = new SpriteBatch(_device);
            
            this.basicEffect = new BasicEffect(_device)
            {
                TextureEnabled = true,
                VertexColorEnabled = true,
            };
            _sprites = content.Load<SpriteSheet>("Content\\BillBoards\\BillBoards");
        }

        public void Reset()
        {
            count = 0;
        }

        /// <summary>
        /// The count wraps by resetting to 0. After the hundredth Add, count is 0, so nothing draws
        /// until the next Add, which writes slot 0 again.
        /// </summary>
        public void Add(BillBoardObject obj)
        {
            items[count] = obj;
            count++;
            if(count >= 100)
                count = 0;
        }

        public void Draw(Matrix projection)
        {
            // Positions are flipped on the way into SpriteBatch and World flips them back, so each
            // point lands where it was. Sprite rows, which SpriteBatch lays out toward +Y, then
            // point down in view space and the image stands upright. CullNone keeps the mirrored
            // triangles visible.
            Matrix flip = Matrix.CreateScale(1, -1, 1);
            basicEffect.World = flip;
            basicEffect.View = Matrix.Identity;
            basicEffect.Projection = projection;

            // One batch per in-party human player, using that player's viewport and view;
            // viewPorts and views need at least that many entries.
            for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
            {
                _device.Viewport = GameStateManagement.ScreenManager.colMan.viewPorts[i];
                // View is identity because each position is moved into view space by hand below.
                // DepthRead tests against the scene without writing depth.
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, DepthStencilState.DepthRead, RasterizerState.CullNone, basicEffect);

                Matrix view = GameStateManagement.ScreenManager.colMan.views[i];

                for (int j = 0; j < count; j++)
                {
                    BillBoardObject obj = items[j];
                    Vector3 pos = Vector3.Transform(obj.Pos, view * flip);
                    // pos.Z goes in as layer depth, which SpriteBatch puts in the vertex z, so the
                    // projection sees the real view-space depth. The factor 0.01 × Scale sizes
                    // texels in world units.
                    spriteBatch.Draw(_sprites.Texture, new Vector2(pos.X, pos.Y), obj.SrcRect, Color.White,
                     0, obj.Origin, 0.01f * obj.Scale, SpriteEffects.None, pos.Z);
                }
                spriteBatch.End();
            }
        }

        public void DrawEdit(Matrix projection)
        {
            Matrix flip = Matrix.CreateScale(1, -1, 1);
            basicEffect.World = flip;
            basicEffect.View = Matrix.Identity;
            basicEffect.Projection = projection;

            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, DepthStencilState.DepthRead, RasterizerState.CullNone, basicEffect);
            // Unlike Draw, this uses the single colMan.view and whatever viewport is current, and
            // draws Text with FontSmall instead of a sprite.
            Matrix view = GameStateManagement.ScreenManager.colMan.view;
            for (int j = 0; j < count; j++)
            {
                BillBoardObject obj = items[j];
                Vector3 pos = Vector3.Transform(obj.Pos, view * flip);
                spriteBatch.DrawString(GameStateManagement.ScreenManager.FontSmall, obj.Text, new Vector2(pos.X, pos.Y),
                    Color.White,
                 0, obj.Origin, 0.01f * obj.Scale, SpriteEffects.None, pos.Z);
            }
            spriteBatch.End();
        }

    
    }
}
