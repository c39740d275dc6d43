using System;
using System.Diagnostics;
using System.Windows.Forms;
using Gma.UserActivityMonitor;
using System.Runtime.InteropServices;
using System.Windows.Taskbar;

namespace MouseSwitcher
{
    static class MouseSwitcherServices
    {
        public static void Initialize()
        {
            watchSwitchingTrigger();
        }

        /// <summary>
        /// Removing handlers before adding keeps exactly one wheel subscription; removing a handler
        /// that was never added does nothing.
        /// </summary>
        static void watchSwitchingTrigger() {
            HookManager.MouseMove -= onMouseMove;
            HookManager.MouseDown -= onMouseDown;
            HookManager.KeyDown -= onKeyDown;
            HookManager.MouseWheel += onWheelMove;
        }

        /// <summary>
        /// Wheel is unhooked while switching so further scrolls over the taskbar don't send the key
        /// chord again.
        /// </summary>
        static void watchSwitchingInterrupt() {
            HookManager.MouseWheel -= onWheelMove;
            HookManager.MouseMove += onMouseMove;
            HookManager.MouseDown += onMouseDown;
            HookManager.KeyDown += onKeyDown;
        }

        static void onWheelMove(object sender, MouseEventArgs e) {
            if (!MouseSwitcherSettings.SwitchingEnabled) return;
            if (!Taskbar.isLocationOverTaskbar(e.Location)) return;
            // Alt+Ctrl+Tab keeps the switcher open after the keys are released, so the user can
            // move within it and it does not commit on release.
            SendKeys.Send("%(^{TAB})");
            watchSwitchingInterrupt();
        }

        static void onMouseMove(object sender, MouseEventArgs e) {
            if (!MouseSwitcherSettings.SwitchingEnabled) return;
            // Moves still over the taskbar are ignored; only leaving it commits or cancels.
            if (Taskbar.isLocationOverTaskbar(e.Location)) return;
            if (!MouseSwitcherSettings.AutoSwitchEnabled) return;

            String procName = GetForegroundProcessName();
            // The switcher is assumed to belong to explorer; any other foreground process means
            // the switcher closed, so watching returns to the wheel trigger.
            if (procName != "explorer") { // stop switching
                watchSwitchingTrigger();
            } else {
                // Hooks stay in interrupt mode here, so each later move off the taskbar sends
                // Enter again until the foreground leaves explorer.
                SendKeys.Send("{ENTER}");
            }
        }

        static void onMouseDown(object sender, MouseEventArgs e) {
            watchSwitchingTrigger();
        }

        static void onKeyDown(object sender, KeyEventArgs e) {
            // These keys navigate the switcher and leave it open; any other key cancels watching.
            switch (e.KeyCode) {
                case Keys.Tab:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.NumPad1:
                case Keys.NumPad2:
                case Keys.NumPad4:
                case Keys.NumPad6:
                case Keys.NumPad7:
                case Keys.NumPad8:
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                    return;
            }

            watchSwitchingTrigger();
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        static String GetForegroundProcessName() {
            IntPtr hwnd = GetForegroundWindow();
            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);

            // Scans every process for the pid; if none matches, "Unknown" is returned, which
            // counts as not explorer.
            foreach (Process p in Process.GetProcesses()) {
                if (p.Id == pid)
                    return p.ProcessName;
            }

            return "Unknown";
        }
    }
}
