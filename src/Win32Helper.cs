using System;
using System.Runtime.InteropServices;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// Flags of the Win32 AnimateWindow call.
    /// </summary>
    [Flags]
    public enum AnimationFlags
    {
        AW_HIDE = 0x00010000,
        AW_BLEND = 0x00080000
    }

    /// <summary>
    /// Commands of the Win32 ShowWindow call.
    /// </summary>
    public enum ShowWindowFlags
    {
        SW_SHOW = 5
    }

    /// <summary>
    /// Calls into user32 for the window of the calling process.
    /// </summary>
    internal static class Win32Helper
    {
        [DllImport("user32.dll")]
        public static extern bool AnimateWindow(IntPtr hwnd, int time, int flags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hwnd, int cmd);
    }
}
