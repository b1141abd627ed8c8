/*
 * Writes Cyrillic text in Latin letters, copying any character missing from the lowercase table
 * unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace Get.Front.SelleTor.Models.Helpers
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Keys are lowercase only; the hard and soft signs map to empty strings, so they drop out.
        /// </summary>
        private static readonly Dictionary<char, string> Latin = new Dictionary<char, string> {
            { 'а', "a" }, { 'б', "b" }, { 'в', "v" }, { 'г', "g" }, { 'д', "d" }, { 'е', "e" }, { 'ё', "e" },
            { 'ж', "zh" }, { 'з', "z" }, { 'и', "i" }, { 'й', "y" }, { 'к', "k" }, { 'л', "l" }, { 'м', "m" },
            { 'н', "n" }, { 'о', "o" }, { 'п', "p" }, { 'р', "r" }, { 'с', "s" }, { 'т', "t" }, { 'у', "u" },
            { 'ф', "f" }, { 'х', "kh" }, { 'ц', "ts" }, { 'ч', "ch" }, { 'ш', "sh" }, { 'щ', "shch" }, { 'ъ', "" },
            { 'ы', "y" }, { 'ь', "" }, { 'э', "e" }, { 'ю', "yu" }, { 'я', "ya" }
        };

        /// <summary>
        /// Writes a Cyrillic name in Latin letters; other characters stay as they are.
        /// </summary>
        internal static string TranslateToEnName(this string name)
        {
            // Capacity is only a starting size; 'щ' alone adds four characters.
            var result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                // Capitals are looked up in lowercase and get only their first Latin letter
                // raised, so 'Ж' gives "Zh"; an empty mapping appends nothing.
                if (!Latin.TryGetValue(char.ToLowerInvariant(c), out string latin))
                    result.Append(c);
                else if (char.IsUpper(c) && latin.Length > 0)
                    result.Append(char.ToUpperInvariant(latin[0])).Append(latin, 1, latin.Length - 1);
                else
                    result.Append(latin);
            }
            return result.ToString();
        }
    }
}
