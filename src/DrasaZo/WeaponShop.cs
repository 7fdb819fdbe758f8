/*
 * A class with only an empty constructor and no state.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class WeaponShop
    {
        public WeaponShop()
        {

        }
    }
}
