/*
 * Positions a ghost car each frame. While its ghost data is active, it advances the data and takes
 * the world matrix from it. Otherwise it parks at the first lap marker, or at the origin when
 * there are no markers.
 */
using Microsoft.Xna.Framework;
using GameStateManagement;

namespace DrasaZo
{
    public class GhostRacer
    {
        public Matrix _world;
        Vector4 _colour = new Vector4(1f, 1f, 1f, 0.5f);

        public GhostData data = new GhostData();

        public GhostRacer()
        {
            data.IsReadOnly = true;
        }

        public void Update(float deltaTime)
        {
            if (data.IsActive)
            {
                // The data is advanced before the matrix is read, and both calls use the same
                // frame time.
                data.Update(deltaTime);
                _world = data.GetMatrix(deltaTime);
            }
            else
            {
                if (ScreenManager.colMan.floors.lapMarkers.Count > 0)
                {
                    _world = Matrix.CreateTranslation(ScreenManager.colMan.floors.lapMarkers[0].position);
                }
                else
                {
                    _world = Matrix.Identity;
                }
            }
        }
    }

}
