using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Taskbar
{
    public enum TaskbarEdge { Bottom, Top, Left, Right }

    public struct TaskbarSettings
    {
        public readonly TaskbarEdge ScreenEdge;
        public readonly int Height;
        public readonly bool AutoHide;

        public TaskbarSettings(TaskbarEdge edge, int height, bool autoHide)
        {
            ScreenEdge = edge;
            Height = height;
            AutoHide = autoHide;
        }
    }

    public static class Taskbar
    {
        public static TaskbarSettings Settings { get; private set; }

        static Taskbar()
        {
            Settings = Win32Native.GetTaskBarInfo();
        }

        /// <summary>
        /// Only the primary screen is tested, and Settings is fixed at first use, so taskbar moves
        /// or resizes afterwards go unnoticed.
        /// </summary>
        public static Boolean isLocationOverTaskbar(Point location) {
            Rectangle scr = Screen.PrimaryScreen.Bounds;
            switch (Settings.ScreenEdge) {
                case TaskbarEdge.Bottom:
                    return location.Y >= (scr.Height - Settings.Height);
                case TaskbarEdge.Left:
                    // Left and Right use Height as the bar's width, since for vertical bars it
                    // holds the horizontal extent.
                    return location.X <= (Settings.Height);
                case TaskbarEdge.Right:
                    return location.X >= (scr.Width - Settings.Height);
                case TaskbarEdge.Top:
                    return location.Y <= (Settings.Height);
            }
            return false;
        }
    }
}
