// Stand-in for the KSJ SDK's key-in helper: hands a key-in to the host program.
using System;

namespace KSJ.SDK.MstnNet
{
    public static class KSJKeyIn
    {
        /// <summary>Set by the host program: runs one key-in line.</summary>
        internal static Action<string> Host;

        public static void KeyIn(string keyin) => Host(keyin);
    }
}
