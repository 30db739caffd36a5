/*
 * Builds the main window of a packet monitor for the local host and wires it to a raw socket. The
 * constructor picks the host address, subscribes an EventHandler, which fills the incoming,
 * outgoing and ports lists, to the socket's PacketArrival event, and starts loading the port table
 * into the static ports field, which that handler reads as formMain.ports. Packets flow only after
 * the start button binds the socket to the same address and runs it; the same button later shuts
 * it down. Form Load and the Info button both go through ShowSplash, which may end the
 * application.
 */
namespace gallerex.IPDog
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using gallerex.forms;
    using gallerex.Ports;
    using ReceiveAll;
    using System.Reflection;
    using System.Resources;

    public class formMain : System.Windows.Forms.Form
    {
        string myIPAdress = "0.0.0.0";
        public RawSocket sockets;
        EventHandler eventHandler;
        /// <summary>
        /// Static so the packet handler can reach the port table without a form reference; it is
        /// assigned in the constructor, before any start click can bind the socket.
        /// </summary>
        public static Ports ports;
        private System.Windows.Forms.TabPage tabPageIncoming;
        private System.Windows.Forms.TabPage tabPageOutgoing;
        private System.Windows.Forms.TabPage tabPagePorts;
        private System.Windows.Forms.Panel panelCommandBar;
        private System.Windows.Forms.ListView lvIncoming;
        private System.Windows.Forms.ListView lvOutgoing;
        private System.Windows.Forms.Button buttonStartStop;
        private System.Windows.Forms.Button buttonClearListView;
        private System.Windows.Forms.Button buttonQuickSettings;
        private System.Windows.Forms.LinkLabel linkLabelMyIP;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ListView lvPorts;
        private System.Windows.Forms.CheckBox checkBoxTopMost;
        private System.Windows.Forms.CheckBox checkBoxOpaCity;
        private System.Windows.Forms.Panel panelRecording;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Button buttonInfo;
        private System.ComponentModel.IContainer components;

        public formMain()
        {
            InitializeComponent();
            ListViewHandler.SetupListViews(lvIncoming,lvOutgoing,lvPorts);
            buttonStartStop.Enabled    = true;
            buttonClearListView.Enabled = true;

            // Ermitteln der IP-Adresse des Hosts
            System.Net.IPHostEntry hostEntry = System.Net.Dns.Resolve(System.Net.Dns.GetHostName());
            // With an empty address list the loop is skipped and the default address above is
            // kept.
            if (hostEntry.AddressList.Length > 0)
            {
                // Every address is visited, so the last address in the list is the one monitored.
                foreach (System.Net.IPAddress ip in hostEntry.AddressList)
                  myIPAdress = ip.ToString();
            }

            sockets = new RawSocket();
            // The handler compares each packet's origin address with this string to split incoming
            // from outgoing, so it must be the same string the socket is bound to in
            // buttonStartStop_Click.
            eventHandler = new EventHandler(lvIncoming,lvOutgoing,lvPorts,myIPAdress);
            sockets.PacketArrival += new RawSocket.PacketArrivedEventHandler(eventHandler.Handler);
            this.Text = Config.TX_MAIN_CAPTION;
            this.Text = this.Text+" - Monitoring: "+hostEntry.HostName + " ("+myIPAdress+")";
            linkLabelMyIP.Text = "Monitoring: "+hostEntry.HostName + " ("+myIPAdress+")";
            
            ports = new Ports();
            
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            // The port file is expected next to the executable, e.g. "C:\Tools\IPDog_Ports.txt"
            // for an executable in C:\Tools.
            ports.PortFilename = path+"\\IPDog_Ports.txt";
            if (!System.IO.File.Exists(ports.PortFilename))
            {
              string msg = "The file: "+ports.PortFilename+" does not exist.\n";
              msg = msg+"Ports cannot be resolved!";
              MessageBox.Show(this,msg,"IPDog - Warning",MessageBoxButtons.OK,MessageBoxIcon.Warning);
              // Load sets Ok false and the not-found reason, which EventHandler then shows.
              ports.Load();
            }
            else
            {
              // The port file loads on a background thread, so packets may be handled while the
              // table is still filling.
              System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(ports.Load));
              thread.Start();
            }
            // The timer drives the blinking recording indicator: one colour change every 500 ms
            // while monitoring.
            timer.Interval  = 500;
            // The timer starts off and is switched on only after a successful start.
            timer.Enabled   = false;
        }

        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                // components owns the tooltip and the timer, so disposing it releases both.
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Only layout and event wiring; the Load event wired near the end is what triggers the
        /// first ShowSplash call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(formMain));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageIncoming = new System.Windows.Forms.TabPage();
            this.lvIncoming = new System.Windows.Forms.ListView();
            this.tabPageOutgoing = new System.Windows.Forms.TabPage();
            this.lvOutgoing = new System.Windows.Forms.ListView();
            this.tabPagePorts = new System.Windows.Forms.TabPage();
            this.lvPorts = new System.Windows.Forms.ListView();
            this.panelCommandBar = new System.Windows.Forms.Panel();
            this.buttonInfo = new System.Windows.Forms.Button();
            this.panelRecording = new System.Windows.Forms.Panel();
            this.checkBoxOpaCity = new System.Windows.Forms.CheckBox();
            this.checkBoxTopMost = new System.Windows.Forms.CheckBox();
            this.linkLabelMyIP = new System.Windows.Forms.LinkLabel();
            this.buttonQuickSettings = new System.Windows.Forms.Button();
            this.buttonClearListView = new System.Windows.Forms.Button();
            this.buttonStartStop = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timer = new System.Windows.Forms.Timer(this.components);
            
            this.tabControl.SuspendLayout();
            this.tabPageIncoming.SuspendLayout();
            this.tabPageOutgoing.SuspendLayout();
            this.tabPagePorts.SuspendLayout();
            this.panelCommandBar.SuspendLayout();
            this.SuspendLayout();
            //  
            // tabControl  
            //  
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.tabControl.Controls.Add(this.tabPageIncoming);
            this.tabControl.Controls.Add(this.tabPageOutgoing);
            this.tabControl.Controls.Add(this.tabPagePorts);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(760, 400);
            this.tabControl.TabIndex = 0;
            //  
            // tabPageIncoming  
            //  
            this.tabPageIncoming.Controls.Add(this.lvIncoming);
            this.tabPageIncoming.Location = new System.Drawing.Point(4, 22);
            this.tabPageIncoming.Name = "tabPageIncoming";
            this.tabPageIncoming.Size = new System.Drawing.Size(752, 374);
            this.tabPageIncoming.TabIndex = 0;
            this.tabPageIncoming.Text = "Incoming";
            //  
            // lvIncoming  
            //  
            this.lvIncoming.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvIncoming.Location = new System.Drawing.Point(0, 0);
            this.lvIncoming.Name = "lvIncoming";
            this.lvIncoming.Size = new System.Drawing.Size(752, 374);
            this.lvIncoming.TabIndex = 0;
            //  
            // tabPageOutgoing  
            //  
            this.tabPageOutgoing.Controls.Add(this.lvOutgoing);
            this.tabPageOutgoing.Location = new System.Drawing.Point(4, 22);
            this.tabPageOutgoing.Name = "tabPageOutgoing";
            this.tabPageOutgoing.Size = new System.Drawing.Size(752, 454);
            this.tabPageOutgoing.TabIndex = 1;
            this.tabPageOutgoing.Text = "Outgoing";
            //  
            // lvOutgoing  
            //  
            this.lvOutgoing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvOutgoing.Location = new System.Drawing.Point(0, 0);
            this.lvOutgoing.Name = "lvOutgoing";
            this.lvOutgoing.Size = new System.Drawing.Size(752, 454);
            this.lvOutgoing.TabIndex = 0;
            //  
            // tabPagePorts  
            //  
            this.tabPagePorts.Controls.Add(this.lvPorts);
            this.tabPagePorts.Location = new System.Drawing.Point(4, 22);
            this.tabPagePorts.Name = "tabPagePorts";
            this.tabPagePorts.Size = new System.Drawing.Size(752, 454);
            this.tabPagePorts.TabIndex = 2;
            this.tabPagePorts.Text = "Ports";
            //  
            // lvPorts  
            //  
            this.lvPorts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvPorts.Location = new System.Drawing.Point(0, 0);
            this.lvPorts.Name = "lvPorts";
            this.lvPorts.Size = new System.Drawing.Size(752, 454);
            this.lvPorts.TabIndex = 0;
            //  
            // panelCommandBar  
            //  
            this.panelCommandBar.Controls.Add(this.buttonInfo);
            this.panelCommandBar.Controls.Add(this.panelRecording);
            this.panelCommandBar.Controls.Add(this.checkBoxOpaCity);
            this.panelCommandBar.Controls.Add(this.checkBoxTopMost);
            this.panelCommandBar.Controls.Add(this.linkLabelMyIP);
            this.panelCommandBar.Controls.Add(this.buttonQuickSettings);
            this.panelCommandBar.Controls.Add(this.buttonClearListView);
            this.panelCommandBar.Controls.Add(this.buttonStartStop);
            this.panelCommandBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelCommandBar.Location = new System.Drawing.Point(0, 398);
            this.panelCommandBar.Name = "panelCommandBar";
            this.panelCommandBar.Size = new System.Drawing.Size(760, 40);
            this.panelCommandBar.TabIndex = 1;
            //  
            // buttonInfo  
            //  
            this.buttonInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonInfo.Location = new System.Drawing.Point(256, 9);
            this.buttonInfo.Name = "buttonInfo";
            this.buttonInfo.Size = new System.Drawing.Size(88, 23);
            this.buttonInfo.TabIndex = 19;
            this.buttonInfo.Text = "&Info";
            this.buttonInfo.Click += new System.EventHandler(this.buttonInfo_Click);
            //  
            // panelRecording  
            //  
            this.panelRecording.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRecording.Location = new System.Drawing.Point(696, 14);
            this.panelRecording.Name = "panelRecording";
            this.panelRecording.Size = new System.Drawing.Size(12, 12);
            this.panelRecording.TabIndex = 18;
            this.toolTip.SetToolTip(this.panelRecording, "Zeigt an das die Überwachung aktiviert ist");
            //  
            // checkBoxOpaCity  
            //  
            this.checkBoxOpaCity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxOpaCity.Location = new System.Drawing.Point(600, 64);
            this.checkBoxOpaCity.Name = "checkBoxOpaCity";
            this.checkBoxOpaCity.Size = new System.Drawing.Size(136, 16);
            this.checkBoxOpaCity.TabIndex = 17;
            this.checkBoxOpaCity.Text = "Transparent";
            this.checkBoxOpaCity.CheckedChanged += new System.EventHandler(this.checkBoxOpaCity_CheckedChanged);
            //  
            // checkBoxTopMost  
            //  
            this.checkBoxTopMost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxTopMost.Location = new System.Drawing.Point(600, 48);
            this.checkBoxTopMost.Name = "checkBoxTopMost";
            this.checkBoxTopMost.Size = new System.Drawing.Size(136, 16);
            this.checkBoxTopMost.TabIndex = 16;
            this.checkBoxTopMost.Text = "Always in foreground";
            this.checkBoxTopMost.CheckedChanged += new System.EventHandler(this.checkBoxTopMost_CheckedChanged);
            //  
            // linkLabelMyIP  
            //  
            this.linkLabelMyIP.Location = new System.Drawing.Point(8, 48);
            this.linkLabelMyIP.Name = "linkLabelMyIP";
            this.linkLabelMyIP.Size = new System.Drawing.Size(288, 16);
            this.linkLabelMyIP.TabIndex = 15;
            this.linkLabelMyIP.TabStop = true;
            this.linkLabelMyIP.Text = "linkLabelMyIP";
            //  
            // buttonQuickSettings  
            //  
            this.buttonQuickSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonQuickSettings.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonQuickSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonQuickSettings.Location = new System.Drawing.Point(720, 8);
            this.buttonQuickSettings.Name = "buttonQuickSettings";
            this.buttonQuickSettings.Size = new System.Drawing.Size(28, 23);
            this.buttonQuickSettings.TabIndex = 14;
            this.buttonQuickSettings.Text = ">>";
            this.buttonQuickSettings.Click += new System.EventHandler(this.buttonQuickSettings_Click);
            //  
            // buttonClearListView  
            //  
            this.buttonClearListView.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonClearListView.Location = new System.Drawing.Point(151, 8);
            this.buttonClearListView.Name = "buttonClearListView";
            this.buttonClearListView.Size = new System.Drawing.Size(96, 23);
            this.buttonClearListView.TabIndex = 11;
            this.buttonClearListView.Text = "&Clear List";
            this.buttonClearListView.Click += new System.EventHandler(this.buttonClearListView_Click);
            //  
            // buttonStartStop  
            //  
            this.buttonStartStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonStartStop.Location = new System.Drawing.Point(8, 8);
            this.buttonStartStop.Name = "buttonStartStop";
            this.buttonStartStop.Size = new System.Drawing.Size(136, 23);
            this.buttonStartStop.TabIndex = 1;
            this.buttonStartStop.Text = "&Start Monitoring";
            this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
            //  timer
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            //  
            // formMain  
            //  
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(760, 438);
            this.Controls.Add(this.panelCommandBar);
            this.Controls.Add(this.tabControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "formMain";
            this.Load += new System.EventHandler(formMain_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPageIncoming.ResumeLayout(false);
            this.tabPageOutgoing.ResumeLayout(false);
            this.tabPagePorts.ResumeLayout(false);
            this.panelCommandBar.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for dialogs such as
        /// MessageBox.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Application.Run(new formMain());
        }

        /// <summary>
        /// Toggles monitoring, using sockets.Running to decide whether this click starts or stops.
        /// </summary>
        private void buttonStartStop_Click(object sender, System.EventArgs e)
        {
            // Buttons stay disabled until the start or stop succeeds; a failed start enables them
            // again so that it can be retried.
            EnableButtons(false);
            this.Cursor = Cursors.WaitCursor;

            if (!sockets.Running)
            {
              try 
              {
                // Any exception from binding or running lands in the catch below, which shows the
                // message and enables the buttons without starting the timer.
                sockets.CreateAndBindSocket(myIPAdress);
                EnableButtons(true);

                buttonStartStop.Text = "&Stop Monitoring";
                sockets.KeepRunning = true;
                // KeepRunning must be set before Run so the receive loop does not stop at once.
                sockets.Run();
                // Reached only when Run returns without throwing, so the indicator blinks only for
                // a started socket.
                timer.Enabled = true;
              } 
              catch (Exception ex) 
              {
                MessageBox.Show(ex.Message,"IPDog - Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                EnableButtons(true);
              }   
            }
            else
            {
              buttonStartStop.Text = "&Start Monitoring";
              try 
              {
                // If Shutdown throws, KeepRunning stays true and the buttons stay disabled, hence
                // the restart prompt.
                sockets.Shutdown();
                sockets.KeepRunning = false;
                EnableButtons(true);
                timer.Enabled = false;
                // Resets the indicator to the bar colour so it is not left red or green after
                // stopping.
                panelRecording.BackColor = panelCommandBar.BackColor;
              } 
              catch (Exception ex) 
              {
                MessageBox.Show(ex.Message+"\nPlease restart IPDog","IPDog - Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
              }   
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Info and the two checkboxes are left untouched, so they stay usable while a start or
        /// stop is in progress.
        /// </summary>
        private void EnableButtons(bool enabled)
        {
          buttonStartStop.Enabled     = enabled;
          buttonClearListView.Enabled = enabled;
          buttonQuickSettings.Enabled = enabled;
          linkLabelMyIP.Enabled       = enabled;
        }

        private void buttonClearListView_Click(object sender, System.EventArgs e)
        {
            // The handler empties its address collection with the list, so lookups stay in step.
            switch (tabControl.SelectedIndex)
            {
                case 0 : { eventHandler.ClearList(lvIncoming);  break; }
                case 1 : { eventHandler.ClearList(lvOutgoing);  break; }
                case 2 : { eventHandler.ClearList(lvPorts);     break; }
                // Tab indexes 0 to 2 follow the order in which the pages were added to tabControl;
                // any other index does nothing.
                default : break;
            }
        }

        private void checkBoxTopMost_CheckedChanged(object sender, System.EventArgs e)
        {
          this.TopMost = checkBoxTopMost.Checked;
          // The choice is mirrored into Config together with the form state.
          Config.TopMost = this.TopMost;
        }

        private void checkBoxOpaCity_CheckedChanged(object sender, System.EventArgs e)
        {
          if (checkBoxOpaCity.Checked)
          {
            // 0.75 shows the form at three quarters opacity; 1.0 below makes it fully opaque
            // again.
            this.Opacity = 0.75;
            Config.Opacity = true;
          }
          else
          {
            this.Opacity = 1.0;
            Config.Opacity = false;
          }
        }

        private void buttonQuickSettings_Click(object sender, System.EventArgs e)
        {
          // The button caption itself is the expanded/collapsed state, so changing ">>" in the
          // designer would break this toggle.
          if (this.buttonQuickSettings.Text == ">>")
          {
            buttonQuickSettings.Text = "<<";
            // Moves 50 pixels from the tab area to the command bar so the checkboxes at y=48 and
            // y=64 become visible.
            tabControl.Height -= 50;
            panelCommandBar.Height += 50;
          }
          else
          {
            buttonQuickSettings.Text = ">>";
            tabControl.Height += 50;
            panelCommandBar.Height -= 50;
          }
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
          // The panel starts with its default colour, so the first tick sets red, then green, and
          // so on: one full red-green cycle per second at the 500 ms interval.
          if (panelRecording.BackColor == Color.Red)
            panelRecording.BackColor = Color.Green;
          else
            panelRecording.BackColor = Color.Red;
          
        }

        private void buttonInfo_Click(object sender, System.EventArgs e)
        {
          ShowSplash(true);
        }

        private void formMain_Load(object sender, System.EventArgs e)
        {
          ShowSplash(false);
        }

        /// <summary>
        /// The splash also performs the licence check; showOnly keeps it open from the Info button
        /// even when the product is registered.
        /// </summary>
        private void ShowSplash(bool showOnly)
        {
          // Both callers use this method: Load passes false and Info passes true.
          formSplash splash = new formSplash();
          splash.BackColor = Color.PaleGoldenrod;

          Assembly assembly = Assembly.GetExecutingAssembly();
          // The resource name must match the default namespace plus file name, otherwise the
          // stream is null and Image.FromStream fails.
          System.IO.Stream st = assembly.GetManifestResourceStream("gallerex.IPDog.ipdog48x48.png");
          // The image is read from an embedded resource, not from a file beside the executable.
          splash.splashImage.Image = Image.FromStream(st);
          
          splash.SplashProduct             = Config.PROGRAM;
          splash.SplashVersion             = Config.XVERSION;
          splash.SplashTopRightText        = "Welcome to "+splash.SplashProduct;
          splash.SplashWaitSecondsIfExpired= 30;
          splash.SplashShowOnly            = showOnly;
          splash.SplashTestPeriod          = 30;
          // checkSetup decides whether the program may continue; false leads to Application.Exit
          // below.
          bool runIPDog = splash.checkSetup(splash.SplashProduct);

          // Application.Exit is called during Load, so the form closes before it is ever used.
          if (!runIPDog)
            Application.Exit();
          else
          {
            // A registered product opened from Load is disposed without being shown; an
            // unregistered product, or any call from Info, shows the splash modally until the user
            // closes it.
            if (splash.isRegistered(splash.SplashProduct) && !splash.SplashShowOnly)
              splash.Dispose();
            else
              splash.ShowDialog();
          }
        }
    }
}
