/*
 * String helpers: ConverToUAlphabetic replaces each NUL, space and underscore with a period, and a
 * native import is declared alongside it.
 */
namespace Tarpan.Common
{
    using global::System;
    using global::System.Runtime.InteropServices;
    public class Utils
    {
        /// <summary>
        /// Marshals the string as a wide-character pointer and passes an IntPtr by reference.
        /// </summary>
        [DllImport("TarpanSessionsNative.dll", EntryPoint = "ConvertToUAlphabetic")]
        internal extern static int _ConvertToUAlphabetic([MarshalAs(UnmanagedType.LPWStr)] string s, ref IntPtr newString);

        public static string ConverToUAlphabetic(string ustring)
        {
            // A null argument throws here; for example "a b_c" ends as "a.b.c".
            ustring = ustring.Replace("\0", ".");
            ustring = ustring.Replace(" ", ".");
            ustring = ustring.Replace("_", ".");
            
            return ustring;
        }
    }
}
