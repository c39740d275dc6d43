using System;
using System.Windows.Forms;
using System.Threading;

namespace MouseSwitcher
{
    public class Program : ApplicationContext
    {
        StubForm form;

        [STAThread]
        static void Main()
        {

            // Ensure only one instance can run at a time
            bool createdNew;
            // Owning the named mutex marks the running copy; a second launch sees createdNew false
            // and exits.
            Mutex instanceMutex = new Mutex(true, "MouseSwitcherApplicationInstanceSet", out createdNew);
            if (!createdNew)
            {
                Application.Exit();
                return;
            }

            Application.Run(new Program());
            // Keeps the mutex reachable until the message loop ends so collection cannot release
            // it early.
            GC.KeepAlive(instanceMutex);
        }

        public Program()
        {
            form = new StubForm();
            form.Visible = false;
            // The form is made MainForm only once it becomes visible, so the hidden stub never
            // closes the context.
            form.VisibleChanged += new EventHandler(form_VisibleChanged);


        }

        void form_VisibleChanged(object sender, EventArgs e)
        {

            // This approach is not ideal, but this is an example for the sake of simplicity.
            MainForm = form;

        }
    }
}
