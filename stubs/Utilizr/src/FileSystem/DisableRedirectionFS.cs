// Stand-in for Utilizr.FileSystem.DisableRedirectionFS (the maker's WOW64 file-system redirection switch): only a
// 32-bit process on 64-bit Windows is redirected, so there is nothing to switch off here.
using System;

namespace Utilizr.FileSystem
{
    public sealed class DisableRedirectionFS : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
