/*
 * Describes one menu item: its label, its enabled, heading and trial-lock flags, its screen
 * position, an action to run, and a way to pick its picture, either by an index function or by a
 * texture function. Most constructors chain into the full index-based one, which defaults the
 * position to -1, -1 and leaves the action and picture null when they are not given.
 * HeadingMenuEntry turns an entry into a disabled heading.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen.
    /// </summary>
    public class MenuEntry
    {
        public string Name;

        public bool IsEnabled = true;

        public bool IsHeading = false;

        public bool IsTrialLocked = false;

        public int PosX;
        public int PosY;

        /// <summary>
        /// At most one of these is set: the index-based constructors fill GetTextureIndex, the
        /// texture-based one fills GetTexture, and the other stays null.
        /// </summary>
        public Func<int> GetTextureIndex;
        public Func<Texture2D> GetTexture;

        public Action DoExecute;

        public int Index;

        public Rectangle lastRenderedRect = new Rectangle();

        public MenuEntry(string name)
            : this(name, true,  false, null, -1, -1, null)
        { }

        public MenuEntry(string name, bool isEnabled)
        : this(name, isEnabled, false, null, -1, -1, null)
        { }

        public MenuEntry(string name, bool isEnabled, bool isTrialLocked)
            : this(name, isEnabled, isTrialLocked, null, -1, -1, null)
        { }

        public MenuEntry(string name, Action doExecute)
            : this(name, true, false, null, -1, -1, doExecute)
        { }

        public MenuEntry(string name, bool isEnabled, MenuGraphic graphic, int posX, int posY, Action doExecute)
            : this(name, isEnabled, false, graphic, posX, posY, doExecute)
        { }

        /// <summary>
        /// Wraps the fixed graphic in a function that always returns its numeric value, so it is
        /// stored the same way as a picture index that changes.
        /// </summary>
        public MenuEntry(string name, bool isEnabled, bool isTrialLocked, MenuGraphic graphic, int posX, int posY, Action doExecute)
            : this(name, isEnabled, isTrialLocked, () => (int)graphic, posX, posY, doExecute)
        { }

        public MenuEntry(string name, bool isEnabled, Func<int> getTexture, int posX, int posY, Action doExecute)
            : this(name, isEnabled, false, getTexture, posX, posY, doExecute)
        { }

        public MenuEntry(
            string name, 
            bool isEnabled, 
            bool isTrialLocked, 
            Func<int> getTexture, 
            int posX, int posY, 
            Action doExecute)
        {
            Name = name;
            IsEnabled = isEnabled;
            IsTrialLocked = isTrialLocked;
            GetTextureIndex = getTexture;
            DoExecute = doExecute;
            PosX = posX;
            PosY = posY;
        }

        /// <summary>
        /// This constructor does not chain, so it sets every field itself; IsHeading stays false
        /// and GetTextureIndex stays null.
        /// </summary>
        public MenuEntry(string name, bool isEnabled, bool isTrialLocked, int posX, int posY, Func<Texture2D> getTexture, Action doExecute)
        {
            Name = name;
            IsEnabled = isEnabled;
            IsTrialLocked = isTrialLocked;
            GetTexture = getTexture;
            DoExecute = doExecute;
            PosX = posX;
            PosY = posY;
        }
    }

    public class HeadingMenuEntry : MenuEntry
    {
        public HeadingMenuEntry(string name)
            : base(name)
        {
            // Set after base construction, overriding the enabled value that MenuEntry(string)
            // passes, so headings always start disabled.
            IsHeading = true;
            IsEnabled = false;
        }
    }
}
