using System.Linq;

namespace CYMENIA.Util
{
    public static class FileUtil
    {
        /// <summary>
        /// Characters no file system the app writes to accepts in a file name.
        /// </summary>
        private static readonly char[] InvalidFileNameChars =
            "<>:\"/\\|?*".Concat(Enumerable.Range(0, 32).Select(x => (char)x)).ToArray();

        /// <summary>
        /// The name with every character a file name cannot hold replaced by '_' and surrounding
        /// blanks and trailing dots removed; the fallback when nothing usable is left.
        /// </summary>
        public static string MakeValidFileName(string name, string fallback)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return fallback;
            }
            var chars = name.Select(x => InvalidFileNameChars.Contains(x) ? '_' : x).ToArray();
            var result = new string(chars).Trim().TrimEnd('.');
            return result.Trim('_').Length == 0 ? fallback : result;
        }
    }
}
