/*
 * Supplies fighter data. The count is fixed at four, and every requested fighter comes back with
 * the same placeholder name and load-failure description.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace DrasaZo
{
    class Loader
    {

        static public int LoadFighterCount()
        {
            return 4;
        }


        static public Fighter LoadFighter(int fighterNumber)
        {
            Fighter fighterInfo;
            fighterInfo.name = "No Name";
            fighterInfo.description = "Name failed to load check your fighters 'details.xml' file";


            return fighterInfo;
        }
    }
}
