using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Taskbar;
using Gma.UserActivityMonitor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MouseSwitcher.Tests
{
    /// <summary>
    /// The program built as Main builds it, the hook's events raised in-process into the handlers
    /// it subscribed, and what it sends read by a form of the test's own that holds the X focus.
    /// </summary>
    public class MouseSwitcherTests : Form
    {
        static readonly string[] events = { "MouseMove", "MouseDown", "MouseWheel", "KeyDown" };
        static readonly Rectangle screen = Screen.PrimaryScreen.Bounds;
        /// <summary>
        /// The last row of the screen counts as over a bottom taskbar, and the middle row counts as
        /// off it.
        /// </summary>
        static readonly Point onTaskbar = new Point(0, screen.Height - 1), offTaskbar = new Point(0, screen.Height / 2);
        static readonly Keys[] altCtrlTab = { Keys.None, Keys.ControlKey | Keys.Control, Keys.Tab | Keys.Control };
        /// <summary>
        /// The handler names follow the order of the events array.
        /// </summary>
        const string switching = "MouseMove MouseDown KeyDown";
        readonly List<Keys> received = new List<Keys>();

        public MouseSwitcherTests() {
            // Empties the hook's static events, so that watching() counts only the handlers of
            // this test's Program and not those left by earlier tests, each of which builds its
            // own Program.
            foreach (string name in events) hook(name).SetValue(null, null);
            new Program();
            Show();
            // Waits until this form holds the X focus, because keys the program sends reach
            // OnKeyDown only while it does.
            xdotool("windowfocus --sync " + Handle);
        }

        protected override void OnKeyDown(KeyEventArgs e) { received.Add(e.KeyData); }

        static FieldInfo hook(string name) { return typeof(HookManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic); }

        /// <summary>The hook events that the program handles, a name for each handler.</summary>
        static string watching() {
            // Gives one name for each handler in the invocation list, so two handlers on one event
            // show up twice. An event with no subscribers adds nothing.
            return string.Join(" ", events.SelectMany(name =>
                ((Delegate)hook(name).GetValue(null))?.GetInvocationList().Select(_ => name) ?? new string[0]));
        }

        /// <summary>Raises a hook event into the program's handlers; returns the keys that it sent.</summary>
        Keys[] raise(string name, EventArgs args) {
            received.Clear();
            ((Delegate)hook(name).GetValue(null))?.DynamicInvoke(null, args);
            // Pumps the message queue several times so the keys sent by the handler reach
            // OnKeyDown before they are read.
            for (int i = 0; i < 5; i++) Application.DoEvents();
            return received.ToArray();
        }

        Keys[] wheel(Point at) { return raise("MouseWheel", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, -120)); }
        Keys[] move(Point to) { return raise("MouseMove", new MouseEventArgs(MouseButtons.None, 0, to.X, to.Y, 0)); }

        static void xdotool(string arguments) { Process.Start("xdotool", arguments).WaitForExit(); }

        static void withSetting(string name, string value, Action act) {
            object before = Application.UserAppDataRegistry.GetValue(name);
            Application.UserAppDataRegistry.SetValue(name, value);
            try { act(); }
            finally {
                // A setting that did not exist before is deleted rather than stored, so later
                // tests read the default again.
                if (before == null) Application.UserAppDataRegistry.DeleteValue(name);
                else Application.UserAppDataRegistry.SetValue(name, before);
            }
        }

        [Fact]
        public void StartWatchesTheWheelAlone() {
            Assert.Equal("MouseWheel", watching());
        }

        [Fact]
        public void WheelOverTheTaskbarSendsAltCtrlTabAndWatchesMovesClicksAndKeys() {
            Assert.Equal(altCtrlTab, wheel(onTaskbar));
            Assert.Equal(switching, watching());
        }

        [Fact]
        public void WheelOffTheTaskbarSendsNothingAndChangesNothing() {
            Assert.Empty(wheel(offTaskbar));
            Assert.Equal("MouseWheel", watching());
        }

        [Fact]
        public void LeavingTheTaskbarWithExplorerInFrontKeepsSwitching() {
            // A copy of xmessage named explorer takes the X focus, and with it the Enter that is sent.
            string explorer = Path.Combine(Path.GetTempPath(), "explorer");
            // The copy is made once and reused by later runs.
            if (!File.Exists(explorer)) File.Copy("/usr/bin/xmessage", explorer);
            using (Process process = Process.Start(explorer, "explorer")) {
                // Blocks until the explorer window exists and has the focus, so the Enter sent on
                // leaving the taskbar lands there.
                xdotool("search --sync --classname explorer windowfocus --sync");
                wheel(onTaskbar);
                move(offTaskbar);
                process.Kill();
            }
            Assert.Equal(switching, watching());
        }

        [Fact]
        public void LeavingTheTaskbarWithAnotherWindowInFrontReturnsToTheWheel() {
            wheel(onTaskbar);
            Assert.Empty(move(offTaskbar));
            Assert.Equal("MouseWheel", watching());
        }

        [Fact]
        public void MovesOverTheTaskbarWhileSwitchingDoNothing() {
            wheel(onTaskbar);
            // The far end of the bottom row is still on the taskbar, so this move does not leave
            // it.
            Assert.Empty(move(new Point(screen.Width - 1, onTaskbar.Y)));
            Assert.Equal(switching, watching());
        }

        [Fact]
        public void ClickEndsSwitching() {
            wheel(onTaskbar);
            raise("MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Equal("MouseWheel", watching());
        }

        [Fact]
        public void NavigationKeysKeepSwitchingAndOtherKeysEndIt() {
            wheel(onTaskbar);
            foreach (Keys key in new[] { Keys.Tab, Keys.End, Keys.Home, Keys.Left, Keys.Up, Keys.Right, Keys.Down, Keys.NumPad1,
                    Keys.NumPad2, Keys.NumPad4, Keys.NumPad6, Keys.NumPad7, Keys.NumPad8, Keys.LShiftKey, Keys.RShiftKey }) {
                raise("KeyDown", new KeyEventArgs(key));
                Assert.Equal(switching, watching());
            }
            // NumPad3 is not in the navigation list above.
            raise("KeyDown", new KeyEventArgs(Keys.NumPad3));
            Assert.Equal("MouseWheel", watching());
        }

        [Fact]
        public void SwitchingDisabledTheWheelDoesNothing() {
            withSetting("SwitchingEnabled", "False", () => Assert.Empty(wheel(onTaskbar)));
            Assert.Equal("MouseWheel", watching());
        }

        [Fact]
        public void AutoSwitchDisabledLeavingTheTaskbarDoesNothing() {
            wheel(onTaskbar);
            withSetting("AutoSwitchEnabled", "False", () => Assert.Empty(move(offTaskbar)));
            Assert.Equal(switching, watching());
        }

        [Fact]
        public void SettingThatIsNeitherTrueNorFalseThrowsFormatException() {
            withSetting("SwitchingEnabled", "yes", () => Assert.Throws<FormatException>(() => MouseSwitcherSettings.SwitchingEnabled));
        }

        [Fact]
        public void GetTaskBarInfoTurnsTheShellAnswerIntoEdgeAndThickness() {
            foreach (TaskbarEdge edge in Enum.GetValues(typeof(TaskbarEdge))) {
                Environment.SetEnvironmentVariable("TASKBAR_SIZE", "30");
                Environment.SetEnvironmentVariable("TASKBAR_EDGE", edge.ToString().ToLower());
                TaskbarSettings settings = Win32Native.GetTaskBarInfo();
                // The variables are cleared before asserting, so a failure does not leak them into
                // the next edge or test.
                Environment.SetEnvironmentVariable("TASKBAR_EDGE", null);
                Environment.SetEnvironmentVariable("TASKBAR_SIZE", null);
                Assert.Equal(edge, settings.ScreenEdge);
                Assert.Equal(30, settings.Height);
            }
        }

        [Fact]
        public void IsLocationOverTaskbarTestsAPointAgainstEachEdge() {
            PropertyInfo settings = typeof(Taskbar).GetProperty("Settings");
            object before = settings.GetValue(null);
            // With a thickness of 40 on a screen 1080 high, the bottom taskbar starts at row 1040.
            // That row is on it and row 1039 is off it.
            int right = screen.Width - 40, bottom = screen.Height - 40;
            var cases = new[] {
                (TaskbarEdge.Bottom, new Point(0, bottom), new Point(0, bottom - 1)), (TaskbarEdge.Top, new Point(0, 40), new Point(0, 41)),
                (TaskbarEdge.Left, new Point(40, 0), new Point(41, 0)), (TaskbarEdge.Right, new Point(right, 0), new Point(right - 1, 0)) };
            foreach (var (edge, on, off) in cases) {
                settings.SetValue(null, new TaskbarSettings(edge, 40, false));
                bool isOn = Taskbar.isLocationOverTaskbar(on), isOff = Taskbar.isLocationOverTaskbar(off);
                // Puts the settings back before asserting, so a failing edge does not leave a
                // made-up taskbar behind for later tests.
                settings.SetValue(null, before);
                Assert.True(isOn && !isOff, edge.ToString());
            }
        }
    }
}
