/*
 * Replaces every character reported by Path.GetInvalidFileNameChars with an underscore, so a text
 * can serve as one file-name segment; "a/b" becomes "a_b".
 */
namespace DocumentCapture
{
    using System;
    using System.IO;
    using System.Text;

    internal static class PathUtility
    {
        public static string CreateEscapedFileName(string name)
        {
            char[] invalids = Path.GetInvalidFileNameChars();
            StringBuilder stringBuilder = new StringBuilder(name);
            foreach (char invalid in invalids)
            {
                stringBuilder.Replace(invalid, '_');
            }

            return stringBuilder.ToString();
        }
    }
}
