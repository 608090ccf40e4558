/*
 * Imports the Win32 ShowScrollBar function from user32.dll to show or hide a window's scroll bars.
 */
namespace Tetra.FeatureRepository
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern int ShowScrollBar(IntPtr hWnd, int iBar, int bShow);
    }
}
