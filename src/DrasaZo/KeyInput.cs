/*
 * Turns the keys that went down since the previous Update into typed text. Update compares the
 * current keyboard state with the one kept from the last call. Each key that was up then and is
 * down now goes through ToChar with the current Shift state. GetChars returns that text until the
 * next Update replaces it, so a key held over many frames types only once.
 */
using System.Text;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    /// <summary>
    /// Turns the keys pressed on the keyboard into the characters they type.
    /// </summary>
    public class KeyInput
    {
        /// <summary>
        /// The default state has no key down, so keys already held at the first Update count as
        /// newly pressed.
        /// </summary>
        KeyboardState _oldState = new KeyboardState();
        string _chars = "";

        /// <summary>
        /// Reads the keyboard: the keys that went down since the last Update become the text of GetChars.
        /// </summary>
        public void Update()
        {
            KeyboardState state = Keyboard.GetState();
            bool shift = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);
            StringBuilder typed = new StringBuilder();

            // Within one frame the characters follow the order GetPressedKeys gives, not the order
            // the keys were hit.
            foreach (Keys key in state.GetPressedKeys())
            {
                if (_oldState.IsKeyUp(key))
                {
                    char c = ToChar(key, shift);
                    // Keys with no character, including Shift itself, give '\0' and are dropped.
                    if (c != '\0')
                        typed.Append(c);
                }
            }

            _chars = typed.ToString();
            _oldState = state;
        }

        /// <summary>
        /// The text typed since the last Update.
        /// </summary>
        public string GetChars()
        {
            return _chars;
        }

        /// <summary>
        /// Maps a key to the character it types on a US layout, with Shift picking the shifted
        /// symbol; anything unmapped gives '\0'.
        /// </summary>
        static char ToChar(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z)
                return (char)((shift ? 'A' : 'a') + (key - Keys.A));
            if (key >= Keys.D0 && key <= Keys.D9)
                return shift ? ")!@#$%^&*("[key - Keys.D0] : (char)('0' + (key - Keys.D0));
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return (char)('0' + (key - Keys.NumPad0));

            switch (key)
            {
                case Keys.Space: return ' ';
                case Keys.OemPeriod: return shift ? '>' : '.';
                case Keys.OemComma: return shift ? '<' : ',';
                case Keys.OemMinus: return shift ? '_' : '-';
                case Keys.OemPlus: return shift ? '+' : '=';
                case Keys.OemQuestion: return shift ? '?' : '/';
                case Keys.OemSemicolon: return shift ? ':' : ';';
                case Keys.OemQuotes: return shift ? '"' : '\'';
                case Keys.OemOpenBrackets: return shift ? '{' : '[';
                case Keys.OemCloseBrackets: return shift ? '}' : ']';
                case Keys.OemPipe: return shift ? '|' : '\\';
                case Keys.OemTilde: return shift ? '~' : '`';
                case Keys.Decimal: return '.';
                default: return '\0';
            }
        }
    }
}
