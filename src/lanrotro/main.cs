/*
 * Main window of the tool: a browser control sits above a multi-line text box that serves as a
 * log, under a menu bar with Tools, Scan and Test. Most menu actions start a background thread.
 * That thread asks for input through InputBox where needed, builds a Scan, AddGame or
 * UpdateAchievementsPictures worker with consoleWriteLine and the shared browser, and runs it.
 * consoleWriteLine moves log writes onto the UI thread, so those workers can log from their own
 * threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace lanrotro
{
    public class main : System.Windows.Forms.Form
    {
        private MenuStrip menuStrip1;
        private SplitContainer splitContainer1;
        /// <summary>
        /// One browser instance is handed to every worker, so actions started at the same time
        /// share it.
        /// </summary>
        private lanrotroBrowserControl.lanrotroBowserControl browser;
        private TextBox console;
        private ToolStripMenuItem outilsToolStripMenuItem;
        private ToolStripMenuItem updateAchievementsPicturesToolStripMenuItem;
        private ToolStripMenuItem scanToolStripMenuItem;
        private ToolStripMenuItem scanAllPlayersToolStripMenuItem;
        private ToolStripMenuItem addGameToolStripMenuItem;
        private ToolStripMenuItem noIncScanPlayerToolStripMenuItem;
        private ToolStripMenuItem updateGameAchievementsPicturesToolStripMenuItem;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem testToolStripMenuItem;
        private ToolStripMenuItem testToolStripMenuItem1;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Public and static, so other classes can read this image address without a form instance.
        /// </summary>
        public static string UrlHiddenAchievement = Constant.SITE + "/img/secret.jpg";

        public main()
        {
            InitializeComponent();
        }

        private delegate void consoleWriteLineDelegate(string str);

        public void consoleWriteLine(string str)
        {
            // Calls from worker threads are sent through Invoke, which blocks the caller until the
            // UI thread has run consoleWriteLine itself.
            if (console.InvokeRequired)
            {
                consoleWriteLineDelegate del = new consoleWriteLineDelegate(consoleWriteLine);
                console.Invoke(del, new object[] { str + '\n' });
            }
            else
            {
                console.AppendText(str + '\n');
            }
        }




        private void updateAchievementsPicturesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(threadingUpdateAchievementsPictures);
            // A background thread does not keep the process alive once the form closes, so a
            // running job is cut off on exit.
            t.IsBackground = true;
            t.Start();
        }

        private void threadingUpdateAchievementsPictures()
        {
            UpdateAchievementsPictures a = new UpdateAchievementsPictures(consoleWriteLine, browser);
            InputBox input = new InputBox();
            input.Label = "The starting game id : ";
            input.Text = "Game ID";
            string i = input.showDialog();
            // An empty result from showDialog is taken as a cancel, and the thread ends without
            // running the worker.
            if (i == "")
                return;
            int id = 0;
            try
            {
                id = int.Parse(i);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
            }
            a.apply(id);
            MessageBox.Show("Over");
        }

        private void scanAllPlayersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(threadingScanAllPlayers);
            t.IsBackground = true;
            t.Start();
        }

       

        private void threadingScanAllPlayers()
        {
            Scan a = new Scan(consoleWriteLine, browser);
            // Runs the whole incremental scan on this thread; "Over" appears only after it returns
            // or the thread ends.
            a.scanIncAllPlayer();
            MessageBox.Show("Over");
        }

        private void addGameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(threadingAddGame);
            t.IsBackground = true;
            t.Start();
        }

        private void threadingAddGame()
        {
            InputBox input = new InputBox();
            input.Text = "Game MSID";
            input.Label = "Game MSID : ";
            string msid = input.showDialog();
            if (msid == "")
                return;

            // The same InputBox is relabelled and shown again to collect the second value.
            input.Text = "Player Gamertag";
            input.Label = "Player Gamertag : ";
            string gamertag = input.showDialog();
            if (gamertag == "")
                return;

            AddGame a = new AddGame(consoleWriteLine, browser);
            a.apply(msid, gamertag);
            MessageBox.Show("Over");
        }

        private void noIncScanPlayerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(threadingNoIncScanPlayer);
            t.IsBackground = true;
            t.Start();
        }
        private void threadingNoIncScanPlayer()
        {
            
            InputBox input = new InputBox();
            input.Text = "Gamertag";
            input.Label = "Gamertag : ";
            string gamertag = input.showDialog();
            if (gamertag == "")
                return;
            Scan a = new Scan(consoleWriteLine, browser);
            a.scanPlayer(gamertag);
            MessageBox.Show("Over");
        }

        private void updateGameAchievementsPicturesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(threadingUpdateGameAchievementsPictures);
            t.IsBackground = true;
            t.Start();
        }
        private void threadingUpdateGameAchievementsPictures()
        {
            InputBox input = new InputBox();
            input.Text = "Game MSID";
            input.Label = "Game MSID : ";
            string msid = input.showDialog();
            if (msid == "")
                return;

            input.Text = "Player Gamertag";
            input.Label = "Player Gamertag : ";
            string gamertag = input.showDialog();
            if (gamertag == "")
                return;

            UpdateAchievementsPictures a = new UpdateAchievementsPictures(consoleWriteLine, browser);
            a.apply(msid, gamertag);
            MessageBox.Show("Over");
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(threadingConnectIncScan);
            t.IsBackground = true;
            t.Start();
        }
        private void threadingConnectIncScan()
        {
            // Unlike the other actions, this one shows no completion message.
            Scan a = new Scan(consoleWriteLine, browser);
            a.connect();
        }

        private void testToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs on the UI thread, not a worker. It uploads a fixed local file to the
                // achievement picture path for game 559, rank 49.
                string src = "C:\\Users\\user\\Desktop\\img\\test.jpg";
                string dest = Constant.FTP_ACHE_IMG + "/" + "559" + "/" + "49" + ".jpg";

                bool dl = DBInterface.ftpUpload(src, dest);

                if (!dl)
                {
                    MessageBox.Show("No upload"); return;
                }
            }
            catch (Exception ex)
            {
                // This catch is what reports a missing source file, because ftpUpload throws on
                // file-open errors instead of returning false.
                MessageBox.Show(ex.Message);
                return;
            }

            MessageBox.Show("Picture saved.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the window and wires the menu handlers. Update Achievements Pictures, Add Game,
        /// Connect and No Inc Scan Player are created with Enabled set to false, so their handlers
        /// run only if that flag is changed. The horizontal split puts the browser in the top
        /// panel, sized 223 pixels, and the log box below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.outilsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateAchievementsPicturesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateGameAchievementsPicturesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addGameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanAllPlayersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noIncScanPlayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.browser = new lanrotroBrowserControl.lanrotroBowserControl();
            this.console = new System.Windows.Forms.TextBox();
            this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();

            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.outilsToolStripMenuItem,
            this.scanToolStripMenuItem,
            this.testToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(671, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // outilsToolStripMenuItem
            // 
            this.outilsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateAchievementsPicturesToolStripMenuItem,
            this.updateGameAchievementsPicturesToolStripMenuItem,
            this.addGameToolStripMenuItem,
            this.connectToolStripMenuItem});
            this.outilsToolStripMenuItem.Name = "outilsToolStripMenuItem";
            this.outilsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.outilsToolStripMenuItem.Text = "Tools";
            // 
            // updateAchievementsPicturesToolStripMenuItem
            // 
            this.updateAchievementsPicturesToolStripMenuItem.Enabled = false;
            this.updateAchievementsPicturesToolStripMenuItem.Name = "updateAchievementsPicturesToolStripMenuItem";
            this.updateAchievementsPicturesToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.updateAchievementsPicturesToolStripMenuItem.Text = "Update Achievements Pictures";
            this.updateAchievementsPicturesToolStripMenuItem.Click += new System.EventHandler(this.updateAchievementsPicturesToolStripMenuItem_Click);
            // 
            // updateGameAchievementsPicturesToolStripMenuItem
            // 
            this.updateGameAchievementsPicturesToolStripMenuItem.Name = "updateGameAchievementsPicturesToolStripMenuItem";
            this.updateGameAchievementsPicturesToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.updateGameAchievementsPicturesToolStripMenuItem.Text = "Update Game Achievements Pictures...";
            this.updateGameAchievementsPicturesToolStripMenuItem.Click += new System.EventHandler(this.updateGameAchievementsPicturesToolStripMenuItem_Click);
            // 
            // addGameToolStripMenuItem
            // 
            this.addGameToolStripMenuItem.Enabled = false;
            this.addGameToolStripMenuItem.Name = "addGameToolStripMenuItem";
            this.addGameToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.addGameToolStripMenuItem.Text = "Add Game...";
            this.addGameToolStripMenuItem.Click += new System.EventHandler(this.addGameToolStripMenuItem_Click);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Enabled = false;
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // scanToolStripMenuItem
            // 
            this.scanToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scanAllPlayersToolStripMenuItem,
            this.noIncScanPlayerToolStripMenuItem});
            this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            this.scanToolStripMenuItem.Size = new System.Drawing.Size(42, 20);
            this.scanToolStripMenuItem.Text = "Scan";
            // 
            // scanAllPlayersToolStripMenuItem
            // 
            this.scanAllPlayersToolStripMenuItem.Name = "scanAllPlayersToolStripMenuItem";
            this.scanAllPlayersToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.scanAllPlayersToolStripMenuItem.Text = "Inc Scan All Players";
            this.scanAllPlayersToolStripMenuItem.Click += new System.EventHandler(this.scanAllPlayersToolStripMenuItem_Click);
            // 
            // noIncScanPlayerToolStripMenuItem
            // 
            this.noIncScanPlayerToolStripMenuItem.Enabled = false;
            this.noIncScanPlayerToolStripMenuItem.Name = "noIncScanPlayerToolStripMenuItem";
            this.noIncScanPlayerToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.noIncScanPlayerToolStripMenuItem.Text = "No Inc Scan Player...";
            this.noIncScanPlayerToolStripMenuItem.Click += new System.EventHandler(this.noIncScanPlayerToolStripMenuItem_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.browser);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.console);
            this.splitContainer1.Size = new System.Drawing.Size(671, 402);
            this.splitContainer1.SplitterDistance = 223;
            this.splitContainer1.TabIndex = 1;
            // 
            // browser
            // 
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(671, 223);
            this.browser.TabIndex = 0;
            // 
            // console
            // 
            this.console.Dock = System.Windows.Forms.DockStyle.Fill;
            this.console.Location = new System.Drawing.Point(0, 0);
            this.console.Multiline = true;
            this.console.Name = "console";
            this.console.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.console.Size = new System.Drawing.Size(671, 175);
            this.console.TabIndex = 0;
            // 
            // testToolStripMenuItem
            // 
            this.testToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.testToolStripMenuItem1});
            this.testToolStripMenuItem.Name = "testToolStripMenuItem";
            this.testToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.testToolStripMenuItem.Text = "Test";
            // 
            // testToolStripMenuItem1
            // 
            this.testToolStripMenuItem1.Name = "testToolStripMenuItem1";
            this.testToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.testToolStripMenuItem1.Text = "Test";
            this.testToolStripMenuItem1.Click += new System.EventHandler(this.testToolStripMenuItem1_Click);
            // 
            // main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(671, 426);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "main";
            this.Text = "Play\'N Hunt";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
