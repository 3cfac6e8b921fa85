using System;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    /// <summary>
    /// Unmanaged memory blocks for the in-memory rotations.
    /// </summary>
    internal static class Memory
    {
        /// <summary>
        /// Throws OutOfMemoryException when the block cannot be had.
        /// </summary>
        public static IntPtr Alloc(int bytes)
        {
            return Marshal.AllocHGlobal(bytes);
        }

        /// <summary>
        /// IntPtr.Zero, left by a failed Alloc, is accepted and does nothing.
        /// </summary>
        public static void Free(IntPtr block)
        {
            if (block != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(block);
            }
        }
    }
}
