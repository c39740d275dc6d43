using System.Windows.Forms;
using Gma.UserActivityMonitor;

namespace MouseSwitcher
{
    public class StubForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Constructing the form installs the global hooks on the UI thread.
        /// </summary>
        public StubForm()
        {
            MouseSwitcherServices.Initialize();
        }
    }
}
