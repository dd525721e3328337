/*
 * Takes the server folder from the first argument, starts missing services, opens the app window
 * and shows the control panel until it closes.
 */
using System;
using System.Windows.Forms;

namespace VerusLauncher
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string xamppDir = args.Length > 0 ? args[0] : @"C:\xampp";
            AppController controller = new AppController(xamppDir);
            controller.StartServicesIfNeeded(delegate(string message) { MessageBox.Show(message); });
            controller.FocusOrReopenAppWindow();
            Application.Run(new ControlPanelForm(controller, xamppDir));
            // Waits for every started server to exit.
            controller.StopServices(true);
        }
    }
}
