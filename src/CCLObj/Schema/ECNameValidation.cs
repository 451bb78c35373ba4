using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// The rules for names of schemas, classes and properties. A valid name starts with a letter
    /// or an underscore and goes on with letters, digits and underscores. Any text can be encoded
    /// into a valid name, each character not allowed becoming "__x" followed by its four-digit
    /// hexadecimal code and "__", and decoded back.
    /// </summary>
    public static class ECNameValidation
    {
        private static readonly Regex s_encodedCharacter = new Regex("__x([0-9A-Fa-f]{4})__", RegexOptions.CultureInvariant);

        /// <summary>
        /// Tells whether the text is a valid name.
        /// </summary>
        internal static bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            for (int i = 0; i < name.Length; i++)
            {
                if (!IsValidCharacter(name[i], i == 0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the text by a valid name that <see cref="DecodeFromValidName"/> turns back into
        /// it. A valid name is left as it is.
        /// </summary>
        public static void EncodeToValidName(ref string name)
        {
            if (string.IsNullOrEmpty(name) || IsValidName(name))
            {
                return;
            }

            StringBuilder encoded = new StringBuilder(name.Length + 16);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (IsValidCharacter(c, i == 0))
                {
                    encoded.Append(c);
                }
                else
                {
                    encoded.Append("__x").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture)).Append("__");
                }
            }
            name = encoded.ToString();
        }

        /// <summary>
        /// Replaces each encoded character of the name by the character it stands for.
        /// </summary>
        public static void DecodeFromValidName(ref string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = s_encodedCharacter.Replace(name, delegate(Match match)
            {
                return ((char)int.Parse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString();
            });
        }

        private static bool IsValidCharacter(char c, bool first)
        {
            if (c == '_' || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
            {
                return true;
            }
            return !first && c >= '0' && c <= '9';
        }
    }
}
