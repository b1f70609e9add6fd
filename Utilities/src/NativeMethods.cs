using System;
using System.Runtime.InteropServices;

namespace Utilities
{
    /// <summary>
    /// The kernel32 calls that DataObjectEx makes when the Windows shell asks it for an HGLOBAL.
    /// </summary>
    internal static class NativeMethods
    {
        public const int GHND = 0x0042;
        public const int GMEM_DDESHARE = 0x2000;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(HandleRef handle);
    }
}
