/*
 * Describes a key binding as a modifier value, a key code and display text, plus an equality
 * comparer that treats two bindings as the same key.
 */
using System.Collections.Generic;

namespace ScreenInStyle.Models
{
    public class Hotkey
    {
        public class DistinctHotkeyComparer : IEqualityComparer<Hotkey>
        {
            /// <summary>
            /// Equality uses only modifierKey and keyCode and ignores hotkeyText. A null argument
            /// throws NullReferenceException.
            /// </summary>
            public bool Equals(Hotkey x, Hotkey y)
            {
                return x.modifierKey == y.modifierKey && x.keyCode == y.keyCode;
            }

            public int GetHashCode(Hotkey obj)
            {
                // Summing the two hashes gives equal hotkeys equal hash codes, matching Equals.
                return obj.modifierKey.GetHashCode() + obj.keyCode.GetHashCode();
            }
        }

        private string _hotkeyText;
        public string hotkeyText { get { return _hotkeyText; } set { _hotkeyText = value; } }
        private uint _modifierKey;
        public uint modifierKey { get { return _modifierKey; } set { _modifierKey = value; } }
        private uint _keyCode;
        public uint keyCode { get { return _keyCode; } set { _keyCode = value; } }
    }
}
