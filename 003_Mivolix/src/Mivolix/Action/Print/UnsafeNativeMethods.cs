/*
 * Imports the kernel32 calls that lock a global memory handle to a pointer and unlock it again.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivolix.Action.Print
{
    internal static class UnsafeNativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        public static extern int GlobalUnlock(IntPtr hMem);
    }
}
