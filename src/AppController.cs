/*
 * Launches a local web server and database only when their ports do not answer, and opens or
 * refocuses a browser app window on localhost. StartService adds each process it starts to the
 * services list, and StopServices kills and clears exactly that list, so servers found already
 * running are left alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace VerusLauncher
{
    public class AppController
    {
        private string xamppDir;
        private List<Process> services = new List<Process>();
        private Process appWindow;

        public AppController(string xamppDir)
        {
            this.xamppDir = xamppDir;
        }

        public bool IsPortOpen(string host, int port, int timeoutMs)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    // Wait returns false if the connect has not finished within timeoutMs; a
                    // refused connection faults the task, so Wait throws and the catch returns
                    // false.
                    return client.ConnectAsync(host, port).Wait(timeoutMs);
                }
                catch (Exception)
                {
                    // Refused or unreachable.
                    return false;
                }
            }
        }

        public Icon LoadAppIcon()
        {
            try
            {
                return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void StartServicesIfNeeded(Action<string> onError)
        {
            string mysqlBin = Path.Combine(xamppDir, "mysql", "bin");
            if (!IsPortOpen("127.0.0.1", 80, 400))
                StartService("Apache", Path.Combine(xamppDir, "apache", "bin", "httpd"), "", onError);
            // With xamppDir C:\xampp this passes --defaults-file="C:\xampp\mysql\bin\my.ini"
            // --standalone; the quotes keep a path with spaces as one argument.
            if (!IsPortOpen("127.0.0.1", 3306, 400))
                StartService("MariaDB/MySQL", Path.Combine(mysqlBin, "mysqld"),
                    "--defaults-file=\"" + Path.Combine(mysqlBin, "my.ini") + "\" --standalone", onError);
        }

        private void StartService(string name, string file, string arguments, Action<string> onError)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WorkingDirectory = xamppDir;
            try
            {
                services.Add(Process.Start(info));
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exception is caught, such as a missing executable; then the error goes
                // to onError, if any, and nothing is added to services.
                if (onError != null) onError("Não foi possível iniciar o " + name + ": " + ex.Message);
            }
        }

        public void StopServices(bool waitForExit)
        {
            foreach (Process service in services)
            {
                if (!service.HasExited) service.Kill();
                if (waitForExit) service.WaitForExit();
            }
            services.Clear();
        }

        public void FocusOrReopenAppWindow()
        {
            // A still-running window is activated by process ID; otherwise a new one is started
            // and replaces the stored process.
            if (appWindow != null && !appWindow.HasExited)
                Interaction.AppActivate(appWindow.Id);
            else
                appWindow = Process.Start("msedge", "--app=http://localhost/");
        }
    }
}
