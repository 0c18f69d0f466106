/*
 * Answers yes/no questions about a window's state. Each method turns an int window handle into an
 * IntPtr and calls the matching user32 function, so callers that keep handles as ints need no
 * interop code of their own.
 */
using System;
using System.Runtime.InteropServices;

namespace ProcessWindowState
{
    static class ProcessWindowState
    {
        /// <summary>
        /// Each import maps the Win32 BOOL result to a bool, where nonzero means true.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool IsWindowEnabled(IntPtr hWnd);

        public static bool IsMaximized(int hWnd)
        {
            return IsZoomed(new IntPtr(hWnd));
        }

        public static bool IsMinimized(int hWnd)
        {
            return IsIconic(new IntPtr(hWnd));
        }

        public static bool IsVisible(int hWnd)
        {
            return IsWindowVisible(new IntPtr(hWnd));
        }

        public static bool IsEnabled(int hWnd)
        {
            return IsWindowEnabled(new IntPtr(hWnd));
        }
    }
}
