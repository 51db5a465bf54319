/*
 * Converts between SecureString and plain strings; null in either direction yields null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class SecureStringExtensions
    {
        public static string ToUnsecureString(this SecureString @this)
        {
            if (@this == null)
                return null;

            var bstr = IntPtr.Zero;
            try
            {
                // The characters are copied to unmanaged memory and read into a managed string,
                // and that memory is then zeroed and freed in finally even if the read throws.
                bstr = Marshal.SecureStringToCoTaskMemUnicode(@this);
                return Marshal.PtrToStringUni(bstr);
            }
            finally
            {
                if (bstr != IntPtr.Zero) Marshal.ZeroFreeCoTaskMemUnicode(bstr);
            }
        }

        public static SecureString ToSecureString(this string @this)
        {
            if (@this == null)
                return null;

            var ss = new SecureString();
            foreach (var c in @this)
                ss.AppendChar(c);
            // Sealing the string makes any further change throw.
            ss.MakeReadOnly();
            return ss;
        }
    }
}
