namespace SelroVo.Dialogs
{
    partial class StartForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartForm));
            this._pbLogo = new System.Windows.Forms.PictureBox();
            this._btnSettings = new System.Windows.Forms.PictureBox();
            this._lblCustomerNumberTitle = new System.Windows.Forms.Label();
            this._lblCustomerNumber = new System.Windows.Forms.Label();
            this.stackpanel = new System.Windows.Forms.FlowLayoutPanel();
            this._panelInfos = new System.Windows.Forms.Panel();
            this._rtbInfo = new SelroVo.Controls.RichTextBoxEx();
            this._pbPrevInfo = new System.Windows.Forms.PictureBox();
            this._pbNextInfo = new System.Windows.Forms.PictureBox();
            this.toolStripMenuItemSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._settingsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemTeamViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemDocs = new System.Windows.Forms.ToolStripMenuItem();
            this.zenneliaAktuellToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zenneliaUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fAQToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHomePage = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutCustomerNumber = new System.Windows.Forms.TableLayoutPanel();
            this._lblRequestLicence = new System.Windows.Forms.LinkLabel();
            this._btnLi = new System.Windows.Forms.Button();
            this._btnYt = new System.Windows.Forms.Button();
            this._btnFb = new System.Windows.Forms.Button();
            this._btnTw = new System.Windows.Forms.Button();
            this._btnXi = new System.Windows.Forms.Button();
            this.panelSocialMedia = new System.Windows.Forms.Panel();
            this._pageIndicator = new SelroVo.Controls.PageIndicator();
            this._fccTile = new SelroVo.Controls.FccTile();
            ((System.ComponentModel.ISupportInitialize)(this._pbLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._btnSettings)).BeginInit();
            this._panelInfos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbPrevInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbNextInfo)).BeginInit();
            this._settingsMenu.SuspendLayout();
            this.tableLayoutCustomerNumber.SuspendLayout();
            this.panelSocialMedia.SuspendLayout();
            this.SuspendLayout();
            // 
            // _pbLogo
            // 
            this._pbLogo.Image = global::SelroVo.Properties.Resources.ZENNELIA_By_DORMERIO_Logo_Black;
            resources.ApplyResources(this._pbLogo, "_pbLogo");
            this._pbLogo.Name = "_pbLogo";
            this._pbLogo.TabStop = false;
            // 
            // _btnSettings
            // 
            this._btnSettings.Image = global::SelroVo.Properties.Resources.settings_dropdown;
            resources.ApplyResources(this._btnSettings, "_btnSettings");
            this._btnSettings.Name = "_btnSettings";
            this._btnSettings.TabStop = false;
            // 
            // _lblCustomerNumberTitle
            // 
            resources.ApplyResources(this._lblCustomerNumberTitle, "_lblCustomerNumberTitle");
            this._lblCustomerNumberTitle.ForeColor = System.Drawing.Color.Gray;
            this._lblCustomerNumberTitle.Name = "_lblCustomerNumberTitle";
            // 
            // _lblCustomerNumber
            // 
            resources.ApplyResources(this._lblCustomerNumber, "_lblCustomerNumber");
            this._lblCustomerNumber.ForeColor = System.Drawing.Color.Gray;
            this._lblCustomerNumber.Name = "_lblCustomerNumber";
            // 
            // stackpanel
            // 
            resources.ApplyResources(this.stackpanel, "stackpanel");
            this.stackpanel.BackColor = System.Drawing.Color.Transparent;
            this.stackpanel.Name = "stackpanel";
            // 
            // _panelInfos
            // 
            this._panelInfos.AllowDrop = true;
            this._panelInfos.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(243)))), ((int)(((byte)(243)))));
            this._panelInfos.Controls.Add(this._rtbInfo);
            this._panelInfos.Controls.Add(this._pbPrevInfo);
            this._panelInfos.Controls.Add(this._pbNextInfo);
            resources.ApplyResources(this._panelInfos, "_panelInfos");
            this._panelInfos.Name = "_panelInfos";
            this._panelInfos.DragDrop += new System.Windows.Forms.DragEventHandler(this._panelInfos_DragDrop);
            this._panelInfos.DragEnter += new System.Windows.Forms.DragEventHandler(this._panelInfos_DragEnter);
            this._panelInfos.DragLeave += new System.EventHandler(this._panelInfos_DragLeave);
            // 
            // _rtbInfo
            // 
            this._rtbInfo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this._rtbInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._rtbInfo, "_rtbInfo");
            this._rtbInfo.Name = "_rtbInfo";
            this._rtbInfo.ReadOnly = true;
            this._rtbInfo.Selectable = false;
            // 
            // _pbPrevInfo
            // 
            this._pbPrevInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this._pbPrevInfo, "_pbPrevInfo");
            this._pbPrevInfo.Name = "_pbPrevInfo";
            this._pbPrevInfo.TabStop = false;
            // 
            // _pbNextInfo
            // 
            this._pbNextInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this._pbNextInfo, "_pbNextInfo");
            this._pbNextInfo.Name = "_pbNextInfo";
            this._pbNextInfo.TabStop = false;
            // 
            // toolStripMenuItemSettings
            // 
            this.toolStripMenuItemSettings.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.toolStripMenuItemSettings.Name = "toolStripMenuItemSettings";
            resources.ApplyResources(this.toolStripMenuItemSettings, "toolStripMenuItemSettings");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // _settingsMenu
            // 
            this._settingsMenu.BackColor = System.Drawing.Color.White;
            this._settingsMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
            this._settingsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSettings,
            this.toolStripSeparator1,
            this.toolStripMenuItemTeamViewer,
            this.toolStripMenuItem1,
            this.toolStripMenuItemDocs,
            this.fAQToolStripMenuItem,
            this.toolStripMenuItemHomePage,
            this.helpToolStripMenuItem,
            this.toolStripMenuItemAbout});
            this._settingsMenu.Name = "_settingsMenu";
            this._settingsMenu.ShowImageMargin = false;
            resources.ApplyResources(this._settingsMenu, "_settingsMenu");
            // 
            // toolStripMenuItemTeamViewer
            // 
            this.toolStripMenuItemTeamViewer.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.toolStripMenuItemTeamViewer.Name = "toolStripMenuItemTeamViewer";
            resources.ApplyResources(this.toolStripMenuItemTeamViewer, "toolStripMenuItemTeamViewer");
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // toolStripMenuItemDocs
            // 
            this.toolStripMenuItemDocs.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zenneliaAktuellToolStripMenuItem,
            this.zenneliaUpdateToolStripMenuItem});
            this.toolStripMenuItemDocs.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.toolStripMenuItemDocs.Name = "toolStripMenuItemDocs";
            resources.ApplyResources(this.toolStripMenuItemDocs, "toolStripMenuItemDocs");
            // 
            // zenneliaAktuellToolStripMenuItem
            // 
            this.zenneliaAktuellToolStripMenuItem.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.zenneliaAktuellToolStripMenuItem.Name = "zenneliaAktuellToolStripMenuItem";
            resources.ApplyResources(this.zenneliaAktuellToolStripMenuItem, "zenneliaAktuellToolStripMenuItem");
            // 
            // zenneliaUpdateToolStripMenuItem
            // 
            this.zenneliaUpdateToolStripMenuItem.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.zenneliaUpdateToolStripMenuItem.Name = "zenneliaUpdateToolStripMenuItem";
            resources.ApplyResources(this.zenneliaUpdateToolStripMenuItem, "zenneliaUpdateToolStripMenuItem");
            // 
            // fAQToolStripMenuItem
            // 
            this.fAQToolStripMenuItem.Name = "fAQToolStripMenuItem";
            resources.ApplyResources(this.fAQToolStripMenuItem, "fAQToolStripMenuItem");
            // 
            // toolStripMenuItemHomePage
            // 
            this.toolStripMenuItemHomePage.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.toolStripMenuItemHomePage.Name = "toolStripMenuItemHomePage";
            resources.ApplyResources(this.toolStripMenuItemHomePage, "toolStripMenuItemHomePage");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // toolStripMenuItemAbout
            // 
            this.toolStripMenuItemAbout.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.toolStripMenuItemAbout.Name = "toolStripMenuItemAbout";
            resources.ApplyResources(this.toolStripMenuItemAbout, "toolStripMenuItemAbout");
            // 
            // tableLayoutCustomerNumber
            // 
            resources.ApplyResources(this.tableLayoutCustomerNumber, "tableLayoutCustomerNumber");
            this.tableLayoutCustomerNumber.Controls.Add(this._lblCustomerNumberTitle, 0, 0);
            this.tableLayoutCustomerNumber.Controls.Add(this._lblCustomerNumber, 1, 0);
            this.tableLayoutCustomerNumber.Controls.Add(this._lblRequestLicence, 2, 0);
            this.tableLayoutCustomerNumber.Name = "tableLayoutCustomerNumber";
            // 
            // _lblRequestLicence
            // 
            resources.ApplyResources(this._lblRequestLicence, "_lblRequestLicence");
            this._lblRequestLicence.DisabledLinkColor = System.Drawing.Color.Blue;
            this._lblRequestLicence.ForeColor = System.Drawing.Color.Blue;
            this._lblRequestLicence.Name = "_lblRequestLicence";
            this._lblRequestLicence.TabStop = true;
            this._lblRequestLicence.VisitedLinkColor = System.Drawing.Color.Blue;
            this._lblRequestLicence.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._lblRequestLicence_LinkClicked);
            // 
            // _btnLi
            // 
            this._btnLi.BackColor = System.Drawing.Color.White;
            this._btnLi.BackgroundImage = global::SelroVo.Properties.Resources.li_642;
            resources.ApplyResources(this._btnLi, "_btnLi");
            this._btnLi.FlatAppearance.BorderSize = 0;
            this._btnLi.Name = "_btnLi";
            this._btnLi.UseVisualStyleBackColor = false;
            // 
            // _btnYt
            // 
            this._btnYt.BackColor = System.Drawing.Color.White;
            this._btnYt.BackgroundImage = global::SelroVo.Properties.Resources.yt_641;
            resources.ApplyResources(this._btnYt, "_btnYt");
            this._btnYt.FlatAppearance.BorderSize = 0;
            this._btnYt.Name = "_btnYt";
            this._btnYt.UseVisualStyleBackColor = false;
            // 
            // _btnFb
            // 
            this._btnFb.BackColor = System.Drawing.Color.White;
            this._btnFb.BackgroundImage = global::SelroVo.Properties.Resources.fb_64;
            resources.ApplyResources(this._btnFb, "_btnFb");
            this._btnFb.FlatAppearance.BorderSize = 0;
            this._btnFb.Name = "_btnFb";
            this._btnFb.UseVisualStyleBackColor = false;
            // 
            // _btnTw
            // 
            this._btnTw.BackColor = System.Drawing.Color.White;
            this._btnTw.BackgroundImage = global::SelroVo.Properties.Resources.tw_64;
            resources.ApplyResources(this._btnTw, "_btnTw");
            this._btnTw.FlatAppearance.BorderSize = 0;
            this._btnTw.Name = "_btnTw";
            this._btnTw.UseVisualStyleBackColor = false;
            // 
            // _btnXi
            // 
            this._btnXi.BackColor = System.Drawing.Color.White;
            this._btnXi.BackgroundImage = global::SelroVo.Properties.Resources.xi_64;
            resources.ApplyResources(this._btnXi, "_btnXi");
            this._btnXi.FlatAppearance.BorderSize = 0;
            this._btnXi.Name = "_btnXi";
            this._btnXi.UseVisualStyleBackColor = false;
            // 
            // panelSocialMedia
            // 
            this.panelSocialMedia.Controls.Add(this._btnLi);
            this.panelSocialMedia.Controls.Add(this._btnXi);
            this.panelSocialMedia.Controls.Add(this._btnYt);
            this.panelSocialMedia.Controls.Add(this._btnTw);
            this.panelSocialMedia.Controls.Add(this._btnFb);
            resources.ApplyResources(this.panelSocialMedia, "panelSocialMedia");
            this.panelSocialMedia.Name = "panelSocialMedia";
            // 
            // _pageIndicator
            // 
            this._pageIndicator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(243)))), ((int)(((byte)(243)))));
            resources.ApplyResources(this._pageIndicator, "_pageIndicator");
            this._pageIndicator.Name = "_pageIndicator";
            // 
            // _fccTile
            // 
            this._fccTile.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(94)))), ((int)(((byte)(164)))));
            resources.ApplyResources(this._fccTile, "_fccTile");
            this._fccTile.Name = "_fccTile";
            // 
            // StartForm
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelSocialMedia);
            this.Controls.Add(this.tableLayoutCustomerNumber);
            this.Controls.Add(this._pageIndicator);
            this.Controls.Add(this._fccTile);
            this.Controls.Add(this._panelInfos);
            this.Controls.Add(this.stackpanel);
            this.Controls.Add(this._btnSettings);
            this.Controls.Add(this._pbLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartForm";
            this.Activated += new System.EventHandler(this.StartForm_Activated);
            this.Load += new System.EventHandler(this.ZenneliaSoftwareSelection_Load);
            this.Shown += new System.EventHandler(this.ZenneliaSoftwareSelection_Shown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.StartForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.StartForm_DragEnter);
            this.DragLeave += new System.EventHandler(this.StartForm_DragLeave);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ZenneliaSoftwareSelection_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this._pbLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._btnSettings)).EndInit();
            this._panelInfos.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pbPrevInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbNextInfo)).EndInit();
            this._settingsMenu.ResumeLayout(false);
            this.tableLayoutCustomerNumber.ResumeLayout(false);
            this.tableLayoutCustomerNumber.PerformLayout();
            this.panelSocialMedia.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.PictureBox _pbLogo;
        private System.Windows.Forms.PictureBox _btnSettings;
        private System.Windows.Forms.Label _lblCustomerNumberTitle;
        private System.Windows.Forms.Label _lblCustomerNumber;
        private System.Windows.Forms.FlowLayoutPanel stackpanel;
        private System.Windows.Forms.Panel _panelInfos;
        private SelroVo.Controls.RichTextBoxEx _rtbInfo;
        private SelroVo.Controls.FccTile _fccTile;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ContextMenuStrip _settingsMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTeamViewer;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAbout;
        private System.Windows.Forms.PictureBox _pbPrevInfo;
        private System.Windows.Forms.PictureBox _pbNextInfo;
        private SelroVo.Controls.PageIndicator _pageIndicator;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDocs;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHomePage;
        private System.Windows.Forms.ToolStripMenuItem zenneliaAktuellToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zenneliaUpdateToolStripMenuItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutCustomerNumber;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.LinkLabel _lblRequestLicence;
        private System.Windows.Forms.Button _btnLi;
        private System.Windows.Forms.Button _btnYt;
        private System.Windows.Forms.Button _btnFb;
        private System.Windows.Forms.Button _btnTw;
        private System.Windows.Forms.Button _btnXi;
        private System.Windows.Forms.Panel panelSocialMedia;
        private System.Windows.Forms.ToolStripMenuItem fAQToolStripMenuItem;
    }
}
