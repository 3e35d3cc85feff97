// Stand-in for Utilizr.SecureStringEx (the maker's SecureString helpers).
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Utilizr
{
    public static class SecureStringEx
    {
        public static SecureString ToSecureString(this string text)
        {
            if (text == null)
                return null;
            var secure = new SecureString();
            foreach (var c in text)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToUnsecureString(this SecureString secure)
        {
            if (secure == null)
                return null;
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
