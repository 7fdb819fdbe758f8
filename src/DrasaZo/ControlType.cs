/*
 * Defines six fixed control types, each with an index, a display name and a flag for whether a
 * person drives it, and gathers them in one array.
 */
using System;
using System.Collections.Generic;

namespace DrasaZo
{
    public class ControlType
    {
        public static ControlType Keys = new ControlType(0, "Keys", true);
        public static ControlType XBox = new ControlType(1, "XBox", true);
        public static ControlType NNet = new ControlType(2, "NNet", false);
        public static ControlType StateMachine = new ControlType(3, "StateMachine", false);
        public static ControlType GhostBasedAI = new ControlType(4, "GhostAI", false);
        public static ControlType Ghost = new ControlType(5, "Ghost", false);

        public string Name;
        public bool IsHuman;
        public int Index;

        /// <summary>
        /// Static initializers run in text order, so the six entries above already exist when this
        /// array is built, and List[t.Index] returns t for each of them.
        /// </summary>
        public static ControlType[] List = new ControlType[] { Keys, XBox, NNet, StateMachine, GhostBasedAI, Ghost };

        public ControlType(int index, string name, bool isHuman)
        {
            Index = index;
            Name = name;
            IsHuman = isHuman;
        }

    }
}
