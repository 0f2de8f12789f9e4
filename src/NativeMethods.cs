/*
 * A window joins the clipboard viewer chain with SetClipboardViewer and leaves it with
 * ChangeClipboardChain. While in the chain, it passes WM_DRAWCLIPBOARD and WM_CHANGECBCHAIN on to
 * the next viewer with SendMessage.
 */
using System;
using System.Runtime.InteropServices;

namespace Branevan
{
    /// <summary>
    /// Windows API calls: the clipboard viewer chain, the cursor position and the memory status.
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_DRAWCLIPBOARD = 0x0308;
        public const int WM_CHANGECBCHAIN = 0x030D;

        /// <summary>
        /// Returns the next viewer in the chain, or zero when there is none; that handle is needed
        /// for forwarding and for leaving.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        /// <summary>
        /// Unlinks hWndRemove, joining the chain to hWndNewNext instead.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref W32Point pt);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

        [StructLayout(LayoutKind.Sequential)]
        public struct W32Point
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// A class, so it is passed by reference, and [In, Out] copies the filled fields back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;

            public MEMORYSTATUSEX()
            {
                // The call fails unless dwLength holds the size: 2×4 + 7×8 = 64 bytes.
                dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            }
        }
    }
}
