// Stand-in for the game's text helpers (Verse): tagged strings, keyed translations, the log and
// the list and string extensions that the mods call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string text)
        {
            rawText = text;
        }

        public static TaggedString Empty => new TaggedString("");

        public string RawText => rawText ?? "";

        public static implicit operator string(TaggedString taggedString) => taggedString.RawText;

        public static implicit operator TaggedString(string text) => new TaggedString(text);

        public override string ToString() => RawText;
    }

    /// <summary>
    /// Keyed strings of the loaded mods; a later mod's key replaces an earlier one.
    /// </summary>
    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static bool CanTranslate(this string key) => keyed.ContainsKey(key);

        /// <summary>
        /// Fills {0}, {1}... with the arguments; a missing key comes back as itself.
        /// </summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            string text = keyed.TryGetValue(key, out string value) ? value : key;
            for (int i = 0; i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", args[i]?.ToString());
            }
            return text;
        }
    }

    public static class Log
    {
        /// <summary>
        /// Every line logged since the start, with its level in front.
        /// </summary>
        public static readonly List<string> Lines = new List<string>();

        public static void Message(string text) => Write("Message", text);

        public static void Warning(string text) => Write("Warning", text);

        public static void Error(string text) => Write("Error", text);

        private static void Write(string level, string text)
        {
            Lines.Add($"{level}: {text}");
            Console.WriteLine($"[{level}] {text}");
        }
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static string CapitalizeFirst(this string text) => text.NullOrEmpty() ? text : char.ToUpper(text[0]) + text.Substring(1);
    }

    public static class GenList
    {
        public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

        public static List<T> ListFullCopyOrNull<T>(this List<T> source) => source?.ToList();
    }

    /// <summary>
    /// The game caches built thing labels; the stand-in builds none, so there is nothing to clear.
    /// </summary>
    public static class GenLabel
    {
        public static void ClearCache()
        {
        }
    }
}
