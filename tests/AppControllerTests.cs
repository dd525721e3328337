/*
 * Tests the controller against real loopback ports, stub server executables and a fake browser
 * script on PATH. Each test needs ports 80 and 3306 free when it starts, since a listener already
 * there changes which services start and what the panel shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace VerusLauncher.Tests
{
    // One class: the tests share the fixed ports 80 and 3306.
    public class AppControllerTests
    {
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static bool WaitForPort(AppController controller, int port)
        {
            // Polls up to 60 times, about 54 seconds at most when each probe waits out its 400 ms
            // timeout.
            for (int i = 0; i < 60; i++)
            {
                if (controller.IsPortOpen("127.0.0.1", port, 400)) return true;
                Thread.Sleep(500);
            }
            return false;
        }

        [Fact]
        public void PanelShowsEachPortState()
        {
            // Only the database port gets a listener, so the panel should show that service online
            // and the web server stopped.
            TcpListener mysql = new TcpListener(IPAddress.Loopback, 3306);
            mysql.Start();
            try
            {
                using (ControlPanelForm form = new ControlPanelForm(new AppController(""), ""))
                {
                    List<string> texts = form.Controls.OfType<Panel>()
                        .SelectMany(p => p.Controls.OfType<Label>()).Select(l => l.Text).ToList();
                    Assert.Contains(texts, t => t.Contains("MariaDB") && t.EndsWith("ATIVO (Online)"));
                    Assert.Contains(texts, t => t.Contains("Apache") && t.EndsWith("PARADO"));
                }
            }
            finally
            {
                mysql.Stop();
            }
        }

        [Fact]
        public void ServicesStartAndStop()
        {
            // Resolves a stubs/xampp folder four levels above the test output, whose executables
            // must open ports 80 and 3306.
            string xampp = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/xampp"));
            AppController controller = new AppController(xampp);
            controller.StartServicesIfNeeded(null);
            bool stopped;
            try
            {
                Assert.True(WaitForPort(controller, 80));
                Assert.True(WaitForPort(controller, 3306));
            }
            finally
            {
                // Stopping runs on another task with a 30 second limit, so a server that never
                // exits fails the test instead of hanging it; in finally, it also runs when a port
                // never opened.
                stopped = Task.Run(() => controller.StopServices(true)).Wait(30000);
            }
            Assert.True(stopped);
            Assert.False(controller.IsPortOpen("127.0.0.1", 80, 400));
            Assert.False(controller.IsPortOpen("127.0.0.1", 3306, 400));
        }

        [Fact]
        public void MissingServicesAreReportedWithoutThrowing()
        {
            List<string> errors = new List<string>();
            // The empty temporary folder has no server executables, so both starts fail and reach
            // the callback instead of throwing.
            new AppController(TempDir()).StartServicesIfNeeded(errors.Add);
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public void AppWindowIsStartedOnceAndReopenedAfterExit()
        {
            string dir = TempDir();
            string log = Path.Combine(dir, "log");
            // The fake logs its process ID and arguments, then execs sleep, which keeps that ID,
            // so the logged ID can be killed later.
            File.WriteAllText(Path.Combine(dir, "msedge"), "#!/bin/sh\necho $$ \"$@\" >> " + log + "\nexec sleep 300\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "msedge")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The colon separator makes this a Unix PATH with the fake found first.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                AppController controller = new AppController(dir);
                controller.FocusOrReopenAppWindow();
                Thread.Sleep(500);
                controller.FocusOrReopenAppWindow();
                Thread.Sleep(500);
                string[] starts = File.ReadAllLines(log);
                // The second call found the first window running, so the script ran only once.
                Assert.Single(starts);
                Assert.EndsWith(" --app=http://localhost/", starts[0]);
                Process.GetProcessById(int.Parse(starts[0].Split(' ')[0])).Kill();
                Thread.Sleep(500);
                controller.FocusOrReopenAppWindow();
                Thread.Sleep(500);
                starts = File.ReadAllLines(log);
                Assert.Equal(2, starts.Length);
                Process.GetProcessById(int.Parse(starts[1].Split(' ')[0])).Kill();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
