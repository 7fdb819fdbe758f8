using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    /// <summary>
    /// Level editor part for coins and truffles. The layout is stored through GenericLoader as
    /// Content/Maps/&lt;level&gt;.col: 16-byte records of x, y, rotation and CollectibleType.
    /// </summary>
    public class CollectibleLayout
    {
        private Texture2D selectTexture;
        private CollectionManager colMan;
        private bool inSelectMode = false;

        public CollectibleLayout(CollectionManager colMan)
        {
            this.colMan = colMan;
        }

        public void LoadContent()
        {
            selectTexture = colMan.collectibles.texture;
        }

        public void SaveLevel(string level)
        {
            // One entry per collectible in the pool up to count; the type is its subType.
            var list = new Position<CollectibleType>[colMan.collectibles.count];
            for (int i = 0; i < colMan.collectibles.count; i++)
            {
                var c = colMan.collectibles.objects[i];
                list[i].x = c.x;
                list[i].y = c.y;
                list[i].rot = c.rotZ;
                list[i].type = (CollectibleType)c.subType;
            }
            GenericLoader.SaveLevel(level, list, list.Length, "col");
        }

        public void LoadLevel(string level)
        {
            Position<CollectibleType>[] posList = GenericLoader.LoadLevel<CollectibleType>(level, "col");
            if (posList != null)
            {
                // As with enemies, the pool is emptied only when a layout was read. New leaves
                // out coins unless the shop is on or the editor is open.
                colMan.collectibles.Reset();
                for (int i = 0; i < posList.Length; i++)
                {
                    colMan.collectibles.New(posList[i].x, posList[i].y, 0, posList[i].type, false);
                }
            }
        }

        public void HandleInput(float sSpaceX, float sSpaceY)
        {
            // Holding shift shows the collectibles' select sheet, as in the floor editor.
            KeyboardState ks = Keyboard.GetState();
            inSelectMode = ks.IsKeyDown(Keys.LeftShift);
        }

        public void Draw(Matrix viewProj)
        {
            colMan.collectibles.Draw(viewProj);

            if (inSelectMode)
                DrawCollectibleSelect();
        }

        private void DrawCollectibleSelect()
        {
            var rect = new Rectangle(0, 0, 512, 512);
            var drawBatch = new SpriteBatch(colMan.device);
            drawBatch.Begin();
            drawBatch.Draw(selectTexture, rect, Color.White);
            drawBatch.End();
        }
    }
}
