/*
 * Thin P/Invoke wrappers over user32 for changing window styles and parents and for pausing the
 * redraw of a WinForms control. SuspendDrawing and ResumeDrawing work as a pair: the first sends
 * WM_SETREDRAW false, and the second turns redraw back on and forces a repaint.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelveRel.OneClickTrading.NET
{
    public class WinApiStaff
    {
        const Int32 WM_SETREDRAW = 11;

        public static Int32 GWL_STYLE = -16;
        public static Int64 WS_CHILD = 0x40000000L;
        public const Int64 WS_VISIBLE = 0x10000000L;
        public const Int64 WS_CLIPCHILDREN = 0x02000000L;
        public const Int64 WS_POPUP = 0x80000000L;

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern Int32 SetWindowLong32(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

        /// <summary>
        /// Takes a 64-bit value so that flags such as WS_POPUP fit as positive constants. The
        /// unchecked cast keeps the low 32 bits, so 0x80000000 becomes -2147483648.
        /// </summary>
        public static Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int64 dwNewLong)
        {
            return SetWindowLong32(hWnd, nIndex, unchecked((Int32)dwNewLong));
        }

        [DllImport("user32.dll")]
        public static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 wMsg, Boolean wParam, Int32 lParam);

        public static void SuspendDrawing(Control parent)
        {
            SendMessage(parent.Handle, WinApiStaff.WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control parent)
        {
            SendMessage(parent.Handle, WinApiStaff.WM_SETREDRAW, true, 0);
            // Refresh repaints the control, because changes made while redraw was off were never
            // drawn.
            parent.Refresh();
        }

    }
}
