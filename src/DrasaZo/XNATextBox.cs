/*
 * Draws a rectangle with word-wrapped text and edits that text by polling the keyboard. Update
 * compares the current keyboard state with the one from the previous call, so a held key acts only
 * once. Backspace removes the last character; any other newly pressed key appends
 * KeyInput.GetChars while the text is shorter than CharLimit. Each change rewraps the text through
 * parseText into _processedText, which Draw shows, falling back to Label in dark gray when the
 * text is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    public class XNATextBox
    {
        KeyboardState _oldKeyboardState = new KeyboardState();
        KeyInput _keys = new KeyInput();

        SpriteFont font
        {
            get
            {
                return GameStateManagement.ScreenManager.fontSmall;
            }
        }

        Texture2D Tex
        {
            get 
            { 
                return GameStateManagement.ScreenManager.blankTexture; 
            }
        }

        string _text = "";
        string _processedText = "";
        /// <summary>
        /// Only picks the fill colour in Draw; Update edits the text either way.
        /// </summary>
        public bool IsActive;
        public string Label;

        public Rectangle Rect
        {
            get;
            private set;
        }

        public int CharLimit
        {
            get;
            private set;
        }

        public string Text 
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                // A null value skips rewrapping and leaves the previous wrapped text.
                if (value != null)
                {
                    _processedText = parseText(value);
                }
            }
        }

        public XNATextBox(Rectangle rect, int charLimit, string label)
        {
            Rect = rect;
            CharLimit = charLimit;
            Label = label;
        }

        public void Draw(SpriteBatch sb, byte alpha)
        {
            if (IsActive)
                sb.Draw(Tex, Rect, Color.White.NewWithAlpha(alpha));
            else
                sb.Draw(Tex, Rect, Color.Gray.NewWithAlpha(alpha));

            if (_text.Length == 0)
            {
                sb.DrawString(font, Label, new Vector2(Rect.X, Rect.Y), Color.DarkGray.NewWithAlpha(alpha));
            }
            else
            {
                sb.DrawString(font, _processedText, new Vector2(Rect.X, Rect.Y), Color.Black.NewWithAlpha(alpha));
            }
        }

        public void Update()
        {
            KeyboardState ks = Keyboard.GetState();
            _keys.Update();

            Keys[] pressedKeys = ks.GetPressedKeys();

            foreach (Keys key in pressedKeys)
            {
                if (_oldKeyboardState.IsKeyUp(key))
                {
                    if (key == Keys.Back)
                    {
                        if (_text.Length > 0)
                        {
                            _text = _text.Remove(_text.Length - 1, 1);
                            _processedText = parseText(_text);
                        }
                    }
                    else if(_text.Length < CharLimit)
                    {
                        _text += _keys.GetChars();
                        _processedText = parseText(_text);
                    }
                }
            }

            // Storing the state here makes the next call treat keys still held down as already
            // handled.
            _oldKeyboardState = ks;
        }

        /// <summary>
        /// Greedy word wrap: each word goes on the current line with a trailing space, unless line
        /// plus word is wider than Rect.Width, in which case the line is emitted first. A single
        /// word wider than the box is never split. Splitting on single spaces keeps an empty entry
        /// for each extra space.
        /// </summary>
        private string parseText(string text)
        {
            string line = String.Empty;
            string returnString = String.Empty;
            string[] wordArray = text.Split(' ');

            foreach (string word in wordArray)
            {
                if (font.MeasureString(line + word).Length() > Rect.Width)
                {
                    returnString = returnString + line + '\n';
                    line = String.Empty;
                }

                line = line + word + ' ';
            }

            return returnString + line;
        }
    }
}
