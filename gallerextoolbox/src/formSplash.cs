/*
 * Shows a small fixed dialog with the product name, a top-right text and a status line, and
 * decides from per-user registry values whether the product may run. Callers set the Splash*
 * properties first, then call checkSetup, which writes the first start date when it is absent and
 * then asks isRegistered. isRegistered compares the stored Key with MD5.GetRegKey of product plus
 * User. Without a match, the days left of SplashTestPeriod decide: while some remain the form is
 * only labelled, and once none remain the OK button is disabled and the form is shown modally
 * until timerExpired's Tick closes it.
 */
namespace gallerex.forms
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using gallerex.toolbox;

    /// <summary>
    /// Splash and licence check: a product is registered when its Key matches the key made from
    /// product and User, otherwise it runs for SplashTestPeriod days from its first start.
    /// </summary>
    public class formSplash : System.Windows.Forms.Form
    {
        /// <summary>
        /// Prefix under HKEY_CURRENT_USER; the product name is appended with no separator, so
        /// "IPDog" gives Software\gallerex\IPDog.
        /// </summary>
        private const string REGKEY = "Software\\gallerex\\";
        /// <summary>
        /// FirstStart is written and parsed with this format and the invariant culture, so the
        /// stored text reads back the same under any locale.
        /// </summary>
        private const string DATEFORMAT = "yyyy-MM-dd";

        /// <summary>
        /// Public so callers can set the image; the other controls are private and reached through
        /// the properties below.
        /// </summary>
        public System.Windows.Forms.PictureBox splashImage;
        private System.Windows.Forms.Label labelProduct;
        private System.Windows.Forms.Label labelTopRight;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Timer timerExpired;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Both start empty, so with only the product set the label reads e.g. "IPDog " with a
        /// trailing space.
        /// </summary>
        string splashProduct = "";
        string splashVersion = "";
        /// <summary>
        /// Zero until set; with zero an unregistered product is expired on its first day, since
        /// daysLeft = 0 - 0 = 0 is not above zero.
        /// </summary>
        int splashTestPeriod;
        /// <summary>
        /// Seconds; checkSetup multiplies by 1000 for the timer interval.
        /// </summary>
        int splashWaitSecondsIfExpired;
        bool splashShowOnly;

        public formSplash()
        {
            InitializeComponent();
        }

        public string SplashProduct
        {
          get { return splashProduct; }
          // Both setters rebuild the label from both fields, so product and version may be set in
          // either order.
          set { splashProduct = value; labelProduct.Text = splashProduct+" "+splashVersion; }
        }

        public string SplashVersion
        {
          get { return splashVersion; }
          set { splashVersion = value; labelProduct.Text = splashProduct+" "+splashVersion; }
        }

        public string SplashTopRightText
        {
          get { return labelTopRight.Text; }
          set { labelTopRight.Text = value; }
        }

        public int SplashTestPeriod
        {
          get { return splashTestPeriod; }
          set { splashTestPeriod = value; }
        }

        public int SplashWaitSecondsIfExpired
        {
          get { return splashWaitSecondsIfExpired; }
          set { splashWaitSecondsIfExpired = value; }
        }

        public bool SplashShowOnly
        {
          get { return splashShowOnly; }
          set { splashShowOnly = value; }
        }

        /// <summary>
        /// components owns timerExpired, which was created with it as container, so disposing it
        /// also disposes the timer.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The timer's Tick is wired to the same handler as the OK button, so when it fires the
        /// dialog closes just as a click would.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splashImage = new System.Windows.Forms.PictureBox();
            this.labelProduct = new System.Windows.Forms.Label();
            this.labelTopRight = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.timerExpired = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            //  
            // splashImage  
            //  
            this.splashImage.Location = new System.Drawing.Point(16, 16);
            this.splashImage.Name = "splashImage";
            this.splashImage.Size = new System.Drawing.Size(48, 48);
            this.splashImage.TabStop = false;
            //  
            // labelTopRight  
            //  
            this.labelTopRight.Location = new System.Drawing.Point(80, 16);
            this.labelTopRight.Name = "labelTopRight";
            this.labelTopRight.Size = new System.Drawing.Size(264, 16);
            this.labelTopRight.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //  
            // labelProduct  
            //  
            this.labelProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.labelProduct.Location = new System.Drawing.Point(80, 40);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Size = new System.Drawing.Size(264, 24);
            //  
            // labelStatus  
            //  
            this.labelStatus.Location = new System.Drawing.Point(16, 80);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(328, 32);
            //  
            // buttonOK  
            //  
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOK.Location = new System.Drawing.Point(256, 120);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(88, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "&OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            //  timerExpired
            this.timerExpired.Tick += new System.EventHandler(this.buttonOK_Click);
            //  
            // formSplash  
            //  
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(360, 156);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelProduct);
            this.Controls.Add(this.labelTopRight);
            this.Controls.Add(this.splashImage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Shared by the button and the timer; stopping the timer first keeps a further Tick from
        /// calling Close again.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
          timerExpired.Enabled = false;
          this.Close();
        }

        /// <summary>
        /// True when User and Key are stored for the product and Key is the key of product+User.
        /// </summary>
        public bool isRegistered(string product)
        {
          // OpenSubKey opens read-only and returns null when the product's key was never created;
          // that counts as unregistered.
          RegistryKey key = Registry.CurrentUser.OpenSubKey(REGKEY+product);
          if (key == null)
            return false;
          string user   = (string) key.GetValue("User");
          string regKey = (string) key.GetValue("Key");
          key.Close();
          // Both values must exist, and the comparison is case-sensitive. Example: product "IPDog"
          // with User "someone" is checked against GetRegKey("IPDogsomeone").
          return user != null && regKey != null && regKey == MD5.GetRegKey(product+user);
        }

        /// <summary>
        /// Records the first start and tells whether the product may run. An expired test period
        /// shows the splash modally for SplashWaitSecondsIfExpired seconds and returns false.
        /// </summary>
        public bool checkSetup(string product)
        {
          // CreateSubKey opens the key writable, or creates it on the first call for a product.
          RegistryKey key = Registry.CurrentUser.CreateSubKey(REGKEY+product);
          // Written only when absent, so later calls keep the first date and the test period
          // counts from it.
          if (key.GetValue("FirstStart") == null)
            key.SetValue("FirstStart", DateTime.Today.ToString(DATEFORMAT, CultureInfo.InvariantCulture));
          // Parsed back even right after writing it; a stored value not in yyyy-MM-dd form makes
          // ParseExact throw FormatException.
          DateTime firstStart = DateTime.ParseExact((string) key.GetValue("FirstStart"), DATEFORMAT, CultureInfo.InvariantCulture);
          string user = (string) key.GetValue("User");
          key.Close();

          // Checked after the key is closed because isRegistered opens it again; a registered
          // product runs whatever FirstStart holds.
          if (isRegistered(product))
          {
            labelStatus.Text = "Registered to "+user;
            return true;
          }
          // Whole days since the first start. Example: period 30, first start 10 days ago gives 20
          // left; 30 days ago gives 0, which counts as expired.
          int daysLeft = SplashTestPeriod - (DateTime.Today - firstStart).Days;
          if (daysLeft > 0)
          {
            labelStatus.Text = "Unregistered version: "+daysLeft+" days of the test period left.";
            return true;
          }
          labelStatus.Text = "The test period of "+SplashTestPeriod+" days has expired.";
          // The button can no longer dismiss the notice; the timer closes the form after the wait,
          // e.g. 5 seconds gives an interval of 5000 ms.
          buttonOK.Enabled = false;
          timerExpired.Interval = SplashWaitSecondsIfExpired * 1000;
          timerExpired.Enabled = true;
          // ShowDialog blocks until the form closes, so false is returned only after the wait.
          this.ShowDialog();
          return false;
        }
    }
}
