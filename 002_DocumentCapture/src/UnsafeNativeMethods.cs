using System.Runtime.InteropServices;
using System;
using System.Security.Permissions;

namespace DocumentCapture
{
    /// <summary>
	/// This class contains methods that are Win32 calls.
	/// </summary>
	static class UnsafeNativeMethods
	{
        /// <summary>
		/// Makes a window towards the forground.  You should call this only if there is reason to do so,
		/// such as when a UAC event supersedes the active window and the user then expects to be interacting with the new one.
		/// You can call this after getting a new dialog to the top, or (especially) after a UAC event.
		/// </summary>
		/// <param name="hWnd">Window handle to move forward</param>
		/// <returns>True if successful, false means you can't set it towards the forground.</returns>
        [DllImportAttribute("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 SendMessage is synchronous: it returns only after the target window handles the
        /// message. The meaning of wParam, lParam and the result depends on Msg.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
	}//end of class UnsafeNativeMethods
}//end of namespace DocumentCapture
