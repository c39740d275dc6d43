using System;
using System.Runtime.InteropServices;

namespace System.Windows.Taskbar
{
    static class Win32Native
    {


        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        static extern uint SHAppBarMessage(int dwMessage, ref APPBARDATA pData);


        enum ABEdge : int
        {
            ABE_LEFT,
            ABE_TOP,
            ABE_RIGHT,
            ABE_BOTTOM
        }

        enum ABMsg : int
        {
            ABM_NEW = 0x00000000,
            ABM_REMOVE = 0x00000001,
            ABM_QUERYPOS = 0x00000002,
            ABM_SETPOS = 0x00000003,
            ABM_GETSTATE = 0x00000004,
            ABM_GETTASKBARPOS = 0x00000005,
            ABM_ACTIVATE = 0x00000006,
            ABM_GETAUTOHIDEBAR = 0x00000007,
            ABM_SETAUTOHIDEBAR = 0x00000008,
            ABM_WINDOWPOSCHANGED = 0x00000009,
            ABM_SETSTATE = 0x0000000A
        }

        enum ABState : int
        {
            ABS_MANUAL = 0x0000000,
            ABS_AUTOHIDE = 0x0000001,
            ABS_ALWAYSONTOP = 0x0000002,
            ABS_AUTOHIDEANDONTOP = 0x0000003
        }

        struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        struct RECT { 
            public int left, top, right, bottom; 
        }

        internal static TaskbarSettings GetTaskBarInfo() {
            TaskbarEdge edge = TaskbarEdge.Bottom;
            int height = 0;
            bool autohide = false;

            // get taskbar dimensions
            APPBARDATA d = new APPBARDATA();
            d.cbSize = Marshal.SizeOf(d);
            SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref d);

            // ABEdge's order gives left 0, top 1, right 2, bottom 3, matching the shell's edge
            // codes.
            switch (d.uEdge) {
                case (int)ABEdge.ABE_BOTTOM:
                    edge = TaskbarEdge.Bottom;
                    // Thickness is taken from the rect, e.g. top 1040, bottom 1080 gives 40.
                    height = d.rc.bottom - d.rc.top;
                    break;
                case (int)ABEdge.ABE_LEFT:
                    edge = TaskbarEdge.Left;
                    height = d.rc.right - d.rc.left;
                    break;
                case (int)ABEdge.ABE_RIGHT:
                    edge = TaskbarEdge.Right;
                    height = d.rc.right - d.rc.left;
                    break;
                case (int)ABEdge.ABE_TOP:
                    edge = TaskbarEdge.Top;
                    // For the top edge the bottom coordinate alone is used, which equals the
                    // thickness only when the rect starts at 0.
                    height = d.rc.bottom;
                    break;
            }

            
            // is the taskbar autohide enabled?
            d = new APPBARDATA();
            d.cbSize = Marshal.SizeOf(d);
            uint retflag = SHAppBarMessage((int)ABMsg.ABM_GETSTATE, ref d);

            // The return is a bit set; autohide with or without always-on-top counts as hidden,
            // other values leave false.
            switch (retflag) {
                case (int)ABState.ABS_AUTOHIDE:
                    autohide = true;
                    break;
                case (int)ABState.ABS_ALWAYSONTOP:
                    autohide = false;
                    break;
                case (int)ABState.ABS_AUTOHIDEANDONTOP:
                    autohide = true;
                    break;
                case (int)ABState.ABS_MANUAL:
                    autohide = false;
                    break;
            }

            return new TaskbarSettings(edge, height, autohide);
        }
    }
}
