// Stand-in for the global mouse and keyboard hook library Gma.UserActivityMonitor, which no registry
// serves here: from its first use it records every pointer and key event on the X display through
// the X RECORD extension, on a background thread, and raises each as one of the four events on the
// thread that first used it, with screen coordinates.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Gma.UserActivityMonitor
{
    public static class HookManager
    {
        public static event MouseEventHandler MouseMove;
        public static event MouseEventHandler MouseDown;
        public static event MouseEventHandler MouseWheel;
        public static event KeyEventHandler KeyDown;

        static readonly SynchronizationContext context = SynchronizationContext.Current;
        static readonly IntPtr display = XOpenDisplay(null);
        static readonly RecordCallback callback = onRecord;

        static HookManager() {
            IntPtr range = XRecordAllocRange();
            Marshal.WriteByte(range, 18, 2); // device events from KeyPress
            Marshal.WriteByte(range, 19, 6); // to MotionNotify
            IntPtr allClients = (IntPtr)3;
            IntPtr recordContext = XRecordCreateContext(display, 0, ref allClients, 1, ref range, 1);
            XSync(display, false);
            new Thread(() => XRecordEnableContext(XOpenDisplay(null), recordContext, callback, IntPtr.Zero)) { IsBackground = true }.Start();
        }

        static void onRecord(IntPtr closure, IntPtr intercepted) {
            IntPtr data = Marshal.ReadIntPtr(intercepted, 32);
            if (Marshal.ReadInt32(intercepted, 24) == 0) { // from the X server
                byte type = Marshal.ReadByte(data, 0), detail = Marshal.ReadByte(data, 1);
                int x = Marshal.ReadInt16(data, 20), y = Marshal.ReadInt16(data, 22);
                if (type == 2) {
                    KeyEventArgs key = new KeyEventArgs(toKeys(detail, Marshal.ReadInt16(data, 28)));
                    context.Post(_ => KeyDown?.Invoke(null, key), null);
                } else if (type == 4 && detail <= 3) {
                    MouseButtons button = detail == 1 ? MouseButtons.Left : detail == 2 ? MouseButtons.Middle : MouseButtons.Right;
                    context.Post(_ => MouseDown?.Invoke(null, new MouseEventArgs(button, 1, x, y, 0)), null);
                } else if (type == 4 && detail <= 5) {
                    context.Post(_ => MouseWheel?.Invoke(null, new MouseEventArgs(MouseButtons.None, 0, x, y, detail == 4 ? 120 : -120)), null);
                } else if (type == 6) {
                    context.Post(_ => MouseMove?.Invoke(null, new MouseEventArgs(MouseButtons.None, 0, x, y, 0)), null);
                }
            }
            XRecordFreeData(intercepted);
        }

        /// <summary>
        /// The Windows key code of a key, from its keysym; keypad keys give NumPad0..9 with NumLock
        /// (Mod2) on and their cursor keys with it off, as on Windows.
        /// </summary>
        static Keys toKeys(byte keycode, int state) {
            long sym = (long)XKeycodeToKeysym(display, keycode, 0);
            long keypadSym = (long)XKeycodeToKeysym(display, keycode, 1);
            if ((state & 0x10) != 0 && keypadSym >= 0xffb0 && keypadSym <= 0xffb9) return Keys.NumPad0 + (int)(keypadSym - 0xffb0);
            if (sym >= 0x61 && sym <= 0x7a) return Keys.A + (int)(sym - 0x61);
            if (sym >= 0x30 && sym <= 0x39) return Keys.D0 + (int)(sym - 0x30);
            switch (sym) {
                case 0x20: return Keys.Space;
                case 0xff09: return Keys.Tab;
                case 0xff0d: return Keys.Enter;
                case 0xff1b: return Keys.Escape;
                case 0xff50: case 0xff95: return Keys.Home;
                case 0xff51: case 0xff96: return Keys.Left;
                case 0xff52: case 0xff97: return Keys.Up;
                case 0xff53: case 0xff98: return Keys.Right;
                case 0xff54: case 0xff99: return Keys.Down;
                case 0xff57: case 0xff9c: return Keys.End;
                case 0xffe1: return Keys.LShiftKey;
                case 0xffe2: return Keys.RShiftKey;
                case 0xffe3: return Keys.LControlKey;
                case 0xffe4: return Keys.RControlKey;
                case 0xffe9: return Keys.LMenu;
                case 0xffea: return Keys.RMenu;
            }
            return Keys.None;
        }

        delegate void RecordCallback(IntPtr closure, IntPtr intercepted);

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        static extern int XSync(IntPtr display, bool discard);

        [DllImport("libX11.so.6")]
        static extern IntPtr XKeycodeToKeysym(IntPtr display, uint keycode, int index);

        [DllImport("libXtst.so.6")]
        static extern IntPtr XRecordAllocRange();

        [DllImport("libXtst.so.6")]
        static extern IntPtr XRecordCreateContext(IntPtr display, int datumFlags, ref IntPtr clients, int clientCount, ref IntPtr ranges, int rangeCount);

        [DllImport("libXtst.so.6")]
        static extern int XRecordEnableContext(IntPtr display, IntPtr context, RecordCallback callback, IntPtr closure);

        [DllImport("libXtst.so.6")]
        static extern void XRecordFreeData(IntPtr data);
    }
}
