using System;
using System.Security.Cryptography;
using System.Text;

namespace Commons
{
    /// <summary>
    /// Console log lines of both programs: the time, the source tag ("SVR", "CLIENT") and the message.
    /// </summary>
    public static class Logging
    {
        public static void Log(string source, string message)
        {
            Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] [" + source + "] " + message);
        }
    }

    public static class Filters
    {
        /// <summary>
        /// The text with every character outside printable ASCII (space to '~') removed, so a tab,
        /// backspace, delete or NUL alone gives "".
        /// </summary>
        public static string ChatTXT(string text)
        {
            StringBuilder kept = new StringBuilder();
            foreach (char c in text)
            {
                if (c >= ' ' && c <= '~') kept.Append(c);
            }
            return kept.ToString();
        }

        /// <summary>
        /// The lowercase hex MD5 of the text's ASCII bytes, the form of the accounts table's passwords.
        /// </summary>
        public static string md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(text)));
        }

        /// <summary>
        /// The mask once per character of the text: Mask("abc", "*") is "***".
        /// </summary>
        public static string Mask(string text, string mask)
        {
            StringBuilder masked = new StringBuilder();
            for (int i = 0; i < text.Length; i++) masked.Append(mask);
            return masked.ToString();
        }
    }

    public static class Math
    {
        /// <summary>
        /// Whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static int Epoch()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
