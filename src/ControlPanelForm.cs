/*
 * Builds a fixed-size dark dialog that shows whether local ports 80 and 3306 accept connections,
 * and offers two actions through the AppController it is given. A WinForms timer re-probes both
 * ports every 1500 ms and recolors the two status labels. The constructor also probes once, so the
 * labels replace "Verificando..." straight away. The restart button runs stop, pause and start on
 * a thread-pool worker, and the timer shows the new state on later ticks.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;

namespace VerusLauncher
{
    public class ControlPanelForm : Form
    {
        private AppController controller;
        private string xamppDir;

        private Label lblApache;
        private Label lblMysql;
        private System.Windows.Forms.Timer timer;

        public ControlPanelForm(AppController ctrl, string xampp)
        {
            controller = ctrl;
            xamppDir = xampp;

            this.Text = "Verus Eclesial - Painel de Controle de Serviços";
            this.Size = new Size(500, 360);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            this.BackColor = Color.FromArgb(15, 23, 42);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5f);

            Icon appIcon = ctrl.LoadAppIcon();
            if (appIcon != null) this.Icon = appIcon;

            Label lblTitle = new Label();
            lblTitle.Text = "Gerenciador de Serviços do Verus";
            lblTitle.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
            lblTitle.ForeColor = Color.FromArgb(212, 168, 67);
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Height = 45;
            lblTitle.TextAlign = ContentAlignment.MiddleCenter;

            Panel statusPanel = new Panel();
            statusPanel.Dock = DockStyle.Top;
            statusPanel.Height = 120;
            statusPanel.Padding = new Padding(20);

            lblApache = new Label();
            lblApache.Text = "Servidor Apache: Verificando...";
            lblApache.Dock = DockStyle.Top;
            lblApache.Height = 35;
            statusPanel.Controls.Add(lblApache);

            // As with the title below, this label is added later than the Apache label, so it
            // docks first and appears above it.
            lblMysql = new Label();
            lblMysql.Text = "Banco de Dados MariaDB/MySQL: Verificando...";
            lblMysql.Dock = DockStyle.Top;
            lblMysql.Height = 35;
            statusPanel.Controls.Add(lblMysql);

            this.Controls.Add(statusPanel);
            // Added later, so it docks first, above the status panel.
            this.Controls.Add(lblTitle);

            Panel btnPanel = new Panel();
            btnPanel.Dock = DockStyle.Bottom;
            btnPanel.Height = 120;
            btnPanel.Padding = new Padding(20, 10, 20, 20);

            Button btnShow = new Button();
            btnShow.Text = "📌 Abrir Janela do Verus";
            btnShow.BackColor = Color.FromArgb(212, 168, 67);
            btnShow.ForeColor = Color.Black;
            btnShow.Font = new Font("Segoe UI", 10f, FontStyle.Bold);
            btnShow.FlatStyle = FlatStyle.Flat;
            btnShow.Dock = DockStyle.Top;
            btnShow.Height = 40;
            btnShow.Click += delegate {
                ctrl.FocusOrReopenAppWindow();
            };
            btnPanel.Controls.Add(btnShow);

            Button btnReinit = new Button();
            btnReinit.Text = "🔄 Reiniciar Serviços";
            btnReinit.BackColor = Color.FromArgb(30, 41, 59);
            btnReinit.ForeColor = Color.White;
            btnReinit.FlatStyle = FlatStyle.Flat;
            // The panel is 120 px tall with 10 px top and 20 px bottom padding, leaving 90 px. The
            // 40 px button at the top and this 35 px one at the bottom leave a 15 px gap between
            // them.
            btnReinit.Dock = DockStyle.Bottom;
            btnReinit.Height = 35;
            btnReinit.Click += delegate {
                // The stop, 800 ms wait and start run on a pool thread so the click handler
                // returns at once. This worker never touches the labels; the UI-thread timer
                // reports the result.
                ThreadPool.QueueUserWorkItem(delegate {
                    ctrl.StopServices(false);
                    Thread.Sleep(800);
                    ctrl.StartServicesIfNeeded(null);
                });
            };
            btnPanel.Controls.Add(btnReinit);

            this.Controls.Add(btnPanel);

            // Fully qualified because System.Threading, also imported, has its own Timer. This one
            // raises Tick on the UI thread, so RefreshStatus may set label properties directly.
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 1500;
            timer.Tick += delegate {
                RefreshStatus();
            };
            timer.Start();

            RefreshStatus();
        }

        /// <summary>
        /// Both probes run one after the other on the UI thread, once from the constructor and then
        /// on every timer tick. Each label turns green when its port answers and red otherwise.
        /// </summary>
        private void RefreshStatus()
        {
            bool apache = controller.IsPortOpen("127.0.0.1", 80, 400);
            bool mysql = controller.IsPortOpen("127.0.0.1", 3306, 400);

            lblApache.Text = "● Servidor Apache (Porta 80): " + (apache ? "ATIVO (Online)" : "PARADO");
            lblApache.ForeColor = apache ? Color.FromArgb(52, 211, 153) : Color.FromArgb(248, 113, 113);

            lblMysql.Text = "● Banco de Dados MariaDB/MySQL (Porta 3306): " + (mysql ? "ATIVO (Online)" : "PARADO");
            lblMysql.ForeColor = mysql ? Color.FromArgb(52, 211, 153) : Color.FromArgb(248, 113, 113);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stops polling as the form closes, so no further ticks start probes or update the
            // labels.
            if (timer != null) timer.Stop();
            base.OnFormClosing(e);
        }
    }
}
