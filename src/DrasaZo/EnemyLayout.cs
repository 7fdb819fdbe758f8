/*
 * Saves, loads and draws a level's enemy layout through a shared CollectionManager. SaveLevel
 * flattens every live enemy into position records stored under the "eny" key. LoadLevel reads
 * those records back, clears the enemy collection and rebuilds it. Draw renders the enemies and,
 * while select mode is on, overlays the enemy texture captured in LoadContent, so LoadContent must
 * run before any draw in select mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace DrasaZo
{
    public class EnemyLayout
    {
        private Texture2D selectTexture;
        private CollectionManager colMan;
        private ButtonState oldB1State = ButtonState.Released;
        private ButtonState oldB2State = ButtonState.Released;
        private EnemyType currentEnemy = EnemyType.Moorey;
        private bool inSelectMode = false;
        private bool editActive = false;
        private Vector2 targetPos = new Vector2();
        private EnemyObject targetObj = null;

        public EnemyLayout(CollectionManager colMan)
        {
            this.colMan = colMan;
        }

        public void LoadContent()
        {
            selectTexture = colMan.enemies.texture;
        }

        public void Update()
        {
        }

        /// <summary>
        /// Each record keeps x, y, Z rotation and the subtype cast back to EnemyType. The array is
        /// exactly as long as the enemy count, so an empty collection saves an empty list.
        /// </summary>
        public void SaveLevel(string level)
        {
            var list = new Position<EnemyType>[colMan.enemies.count];
            for (int i = 0; i < colMan.enemies.count; i++)
            {
                var e = colMan.enemies.objects[i];
                list[i].x = e.x;
                list[i].y = e.y;
                list[i].rot = e.rotZ;
                list[i].type = (EnemyType)e.subType;
            }
            GenericLoader.SaveLevel(level, list, list.Length, "eny");
        }

        public void LoadLevel(string level)
        {
            Position<EnemyType>[] posList = GenericLoader.LoadLevel<EnemyType>(level, "eny");
            // A null load result leaves the current enemies untouched; only a successful load
            // resets the collection.
            if (posList != null)
            {
                colMan.enemies.Reset();
                int len = posList.Length;
                for (int i = 0; i < len; i++)
                {
                    Position<EnemyType> pos = posList[i];
                    // The fifth argument is 3 minus the numeric Class option and is shared by
                    // every loaded enemy, so Class 1 gives 2.
                    colMan.enemies.New(pos.x, pos.y, 0, pos.type, 3 - (int)ScreenManager.colMan.options.Class, pos.rot, 1, 0);
                }
            }
        }

        public void HandleInput(float sSpaceX, float sSpaceY)
        {
            //Check For Keyboard Input
            KeyboardState ks = Keyboard.GetState();
        }

        public void Draw(Matrix viewProj)
        {
            colMan.enemies.Draw(viewProj);

            if (inSelectMode)
                DrawEnemySelect();
        }

        private void DrawEnemySelect()
        {
            // The selection texture is stretched into a 512 by 512 square at the top-left corner.
            var rect = new Rectangle(0, 0, 512, 512);
            var drawBatch = new SpriteBatch(colMan.device);
            drawBatch.Begin();
            drawBatch.Draw(selectTexture, rect, Color.White);
            drawBatch.End();
        }

        private void PickEnemySelect()
        {
        }
    }
}
