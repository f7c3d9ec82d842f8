namespace SFDLauncher
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( Form1 ) );
            this.lblStatusDownload = new System.Windows.Forms.Label();
            this.timerStatus = new System.Windows.Forms.Timer( this.components );
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.panel1 = new System.Windows.Forms.Panel();
            this.linkLabelMapsFolder = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelStart = new System.Windows.Forms.Panel();
            this.linkLabelForceUpdate = new System.Windows.Forms.LinkLabel();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnTryAgain = new System.Windows.Forms.Button();
            this.btnDownloadStart = new System.Windows.Forms.Button();
            this.btnStartGame = new System.Windows.Forms.Button();
            this.lblStatusStart = new System.Windows.Forms.Label();
            this.panelUpdate = new System.Windows.Forms.Panel();
            this.btnDownloadAbort = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ( ( System.ComponentModel.ISupportInitialize )( this.pictureBox1 ) ).BeginInit();
            this.panelStart.SuspendLayout();
            this.panelUpdate.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblStatusDownload
            // 
            this.lblStatusDownload.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.lblStatusDownload.BackColor = System.Drawing.Color.Black;
            this.lblStatusDownload.ForeColor = System.Drawing.Color.White;
            this.lblStatusDownload.Location = new System.Drawing.Point( 4, 11 );
            this.lblStatusDownload.Name = "lblStatusDownload";
            this.lblStatusDownload.Size = new System.Drawing.Size( 346, 25 );
            this.lblStatusDownload.TabIndex = 0;
            this.lblStatusDownload.Text = "Checking for updates...";
            this.lblStatusDownload.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerStatus
            // 
            this.timerStatus.Enabled = true;
            this.timerStatus.Interval = 25;
            this.timerStatus.Tick += new System.EventHandler( this.timerStatus_Tick );
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point( 4, 39 );
            this.progressBar1.MarqueeAnimationSpeed = 1;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size( 351, 18 );
            this.progressBar1.Step = 1;
            this.progressBar1.TabIndex = 4;
            // 
            // webBrowser1
            // 
            this.webBrowser1.AllowWebBrowserDrop = false;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new System.Drawing.Point( 4, 1 );
            this.webBrowser1.MinimumSize = new System.Drawing.Size( 20, 20 );
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.Size = new System.Drawing.Size( 617, 311 );
            this.webBrowser1.TabIndex = 5;
            this.webBrowser1.Url = new System.Uri( "http://selritor.com/SFD/SFDUpdates.aspx", System.UriKind.Absolute );
            this.webBrowser1.Visible = false;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler( this.webBrowser1_DocumentCompleted );
            // 
            // panel1
            // 
            this.panel1.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.panel1.Controls.Add( this.linkLabelMapsFolder );
            this.panel1.Controls.Add( this.pictureBox1 );
            this.panel1.Controls.Add( this.panelStart );
            this.panel1.Controls.Add( this.panelUpdate );
            this.panel1.Location = new System.Drawing.Point( 0, 320 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size( 621, 120 );
            this.panel1.TabIndex = 6;
            // 
            // linkLabelMapsFolder
            // 
            this.linkLabelMapsFolder.AutoSize = true;
            this.linkLabelMapsFolder.LinkColor = System.Drawing.Color.DarkRed;
            this.linkLabelMapsFolder.Location = new System.Drawing.Point( 12, 95 );
            this.linkLabelMapsFolder.Name = "linkLabelMapsFolder";
            this.linkLabelMapsFolder.Size = new System.Drawing.Size( 126, 13 );
            this.linkLabelMapsFolder.TabIndex = 9;
            this.linkLabelMapsFolder.TabStop = true;
            this.linkLabelMapsFolder.Text = "Show Downloaded Maps";
            this.linkLabelMapsFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkLabelMapsFolder_LinkClicked );
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = global::SFDLauncher.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point( 19, 31 );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size( 216, 48 );
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // panelStart
            // 
            this.panelStart.Controls.Add( this.linkLabelForceUpdate );
            this.panelStart.Controls.Add( this.btnHelp );
            this.panelStart.Controls.Add( this.btnTryAgain );
            this.panelStart.Controls.Add( this.btnDownloadStart );
            this.panelStart.Controls.Add( this.btnStartGame );
            this.panelStart.Controls.Add( this.lblStatusStart );
            this.panelStart.Location = new System.Drawing.Point( 260, 0 );
            this.panelStart.Name = "panelStart";
            this.panelStart.Size = new System.Drawing.Size( 360, 120 );
            this.panelStart.TabIndex = 6;
            // 
            // linkLabelForceUpdate
            // 
            this.linkLabelForceUpdate.AutoSize = true;
            this.linkLabelForceUpdate.DisabledLinkColor = System.Drawing.Color.FromArgb( ( ( int )( ( ( byte )( 64 ) ) ) ), ( ( int )( ( ( byte )( 64 ) ) ) ), ( ( int )( ( ( byte )( 64 ) ) ) ) );
            this.linkLabelForceUpdate.LinkColor = System.Drawing.Color.DarkRed;
            this.linkLabelForceUpdate.Location = new System.Drawing.Point( 4, 95 );
            this.linkLabelForceUpdate.Name = "linkLabelForceUpdate";
            this.linkLabelForceUpdate.Size = new System.Drawing.Size( 72, 13 );
            this.linkLabelForceUpdate.TabIndex = 9;
            this.linkLabelForceUpdate.TabStop = true;
            this.linkLabelForceUpdate.Text = "Force Update";
            this.linkLabelForceUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkLabelForceUpdate_LinkClicked );
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.Location = new System.Drawing.Point( 96, 90 );
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size( 67, 23 );
            this.btnHelp.TabIndex = 7;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Visible = false;
            this.btnHelp.Click += new System.EventHandler( this.btnHelp_Click );
            // 
            // btnTryAgain
            // 
            this.btnTryAgain.BackColor = System.Drawing.SystemColors.Control;
            this.btnTryAgain.Location = new System.Drawing.Point( 169, 90 );
            this.btnTryAgain.Name = "btnTryAgain";
            this.btnTryAgain.Size = new System.Drawing.Size( 90, 23 );
            this.btnTryAgain.TabIndex = 6;
            this.btnTryAgain.Text = "Try Again";
            this.btnTryAgain.UseVisualStyleBackColor = true;
            this.btnTryAgain.Visible = false;
            this.btnTryAgain.Click += new System.EventHandler( this.btnTryAgain_Click );
            // 
            // btnDownloadStart
            // 
            this.btnDownloadStart.BackColor = System.Drawing.SystemColors.Control;
            this.btnDownloadStart.Location = new System.Drawing.Point( 169, 90 );
            this.btnDownloadStart.Name = "btnDownloadStart";
            this.btnDownloadStart.Size = new System.Drawing.Size( 90, 23 );
            this.btnDownloadStart.TabIndex = 5;
            this.btnDownloadStart.Text = "Download Now";
            this.btnDownloadStart.UseVisualStyleBackColor = true;
            this.btnDownloadStart.Visible = false;
            this.btnDownloadStart.Click += new System.EventHandler( this.btnDownloadStart_Click );
            // 
            // btnStartGame
            // 
            this.btnStartGame.BackColor = System.Drawing.SystemColors.Control;
            this.btnStartGame.Location = new System.Drawing.Point( 265, 90 );
            this.btnStartGame.Name = "btnStartGame";
            this.btnStartGame.Size = new System.Drawing.Size( 90, 23 );
            this.btnStartGame.TabIndex = 5;
            this.btnStartGame.Text = "Start Game";
            this.btnStartGame.UseVisualStyleBackColor = true;
            this.btnStartGame.Click += new System.EventHandler( this.btnStartGame_Click );
            // 
            // lblStatusStart
            // 
            this.lblStatusStart.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.lblStatusStart.BackColor = System.Drawing.Color.Black;
            this.lblStatusStart.ForeColor = System.Drawing.Color.White;
            this.lblStatusStart.Location = new System.Drawing.Point( 4, 11 );
            this.lblStatusStart.Name = "lblStatusStart";
            this.lblStatusStart.Size = new System.Drawing.Size( 350, 25 );
            this.lblStatusStart.TabIndex = 0;
            this.lblStatusStart.Text = "Checking for updates";
            this.lblStatusStart.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelUpdate
            // 
            this.panelUpdate.Controls.Add( this.btnDownloadAbort );
            this.panelUpdate.Controls.Add( this.progressBar1 );
            this.panelUpdate.Controls.Add( this.lblStatusDownload );
            this.panelUpdate.Location = new System.Drawing.Point( 260, 0 );
            this.panelUpdate.Name = "panelUpdate";
            this.panelUpdate.Size = new System.Drawing.Size( 360, 120 );
            this.panelUpdate.TabIndex = 7;
            this.panelUpdate.Visible = false;
            // 
            // btnDownloadAbort
            // 
            this.btnDownloadAbort.BackColor = System.Drawing.SystemColors.Control;
            this.btnDownloadAbort.Location = new System.Drawing.Point( 265, 90 );
            this.btnDownloadAbort.Name = "btnDownloadAbort";
            this.btnDownloadAbort.Size = new System.Drawing.Size( 90, 23 );
            this.btnDownloadAbort.TabIndex = 5;
            this.btnDownloadAbort.Text = "Cancel";
            this.btnDownloadAbort.UseVisualStyleBackColor = true;
            this.btnDownloadAbort.Click += new System.EventHandler( this.btnDownloadAbort_Click );
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size( 622, 440 );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.webBrowser1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ( ( System.Drawing.Icon )( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Superfighters Deluxe Launcher";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.Form1_FormClosing );
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.Form1_FormClosed );
            this.Load += new System.EventHandler( this.Form1_Load );
            this.Shown += new System.EventHandler( this.Form1_Shown );
            this.panel1.ResumeLayout( false );
            this.panel1.PerformLayout();
            ( ( System.ComponentModel.ISupportInitialize )( this.pictureBox1 ) ).EndInit();
            this.panelStart.ResumeLayout( false );
            this.panelStart.PerformLayout();
            this.panelUpdate.ResumeLayout( false );
            this.ResumeLayout( false );

        }

        private System.Windows.Forms.Label lblStatusDownload;
        private System.Windows.Forms.Timer timerStatus;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnDownloadStart;
        private System.Windows.Forms.Button btnStartGame;
        private System.Windows.Forms.Panel panelStart;
        private System.Windows.Forms.Panel panelUpdate;
        private System.Windows.Forms.Button btnDownloadAbort;
        private System.Windows.Forms.Label lblStatusStart;
        private System.Windows.Forms.Button btnTryAgain;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.LinkLabel linkLabelForceUpdate;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.LinkLabel linkLabelMapsFolder;
    }
}
