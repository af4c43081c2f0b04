// Stand-in for the maker's string helpers (AC.Shared.Utility.StringExtensions).
namespace AC.Shared.Utility
{
    public static class StringExtensions
    {
        /// <summary>Replaces each occurrence of any of the characters with the replacement.</summary>
        public static string Replace(this string text, char[] characters, char replacement)
        {
            foreach (char c in characters) text = text.Replace(c, replacement);
            return text;
        }
    }
}
