namespace SelroVo.TabViews
{
	partial class LicenceView
	{
		private System.ComponentModel.IContainer components;

		private SelroVo.Controls.DataGridView.ZenneliaDataGridView DGVData;
		private System.Windows.Forms.Label lbLicenseOwner;
		private System.Windows.Forms.Label lbLicenseInfo;
		private SelroVo.Controls.ZenneliaButton CmdSearch;
		private SelroVo.Controls.ZenneliaButton Cmd10Days;
		private SelroVo.Controls.ZenneliaButton CmdResetDemoTimeBounds;
		private SelroVo.Controls.ZenneliaButton CmdLicenseManager;
		private SelroVo.Controls.ZenneliaButton CmdDeleteSystemLicense;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenceView));
			this.DGVData = new SelroVo.Controls.DataGridView.ZenneliaDataGridView();
			this.lbLicenseOwner = new System.Windows.Forms.Label();
			this.lbLicenseInfo = new System.Windows.Forms.Label();
			this.CmdSearch = new SelroVo.Controls.ZenneliaButton();
			this.Cmd10Days = new SelroVo.Controls.ZenneliaButton();
			this.CmdResetDemoTimeBounds = new SelroVo.Controls.ZenneliaButton();
			this.CmdLicenseManager = new SelroVo.Controls.ZenneliaButton();
			this.CmdDeleteSystemLicense = new SelroVo.Controls.ZenneliaButton();
			((System.ComponentModel.ISupportInitialize)(this.DGVData)).BeginInit();
			this.SuspendLayout();
			// 
			// DGVData
			// 
			this.DGVData.AllowUserToAddRows = false;
			this.DGVData.AllowUserToDeleteRows = false;
			this.DGVData.AllowUserToResizeColumns = false;
			this.DGVData.AllowUserToResizeRows = false;
			resources.ApplyResources(this.DGVData, "DGVData");
			this.DGVData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.DGVData.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.DGVData.Name = "DGVData";
			this.DGVData.RowHeadersVisible = false;
			this.DGVData.SelectionChanged += new System.EventHandler(this.DGVData_SelectionChanged);
			// 
			// lbLicenseOwner
			// 
			resources.ApplyResources(this.lbLicenseOwner, "lbLicenseOwner");
			this.lbLicenseOwner.Name = "lbLicenseOwner";
			// 
			// lbLicenseInfo
			// 
			resources.ApplyResources(this.lbLicenseInfo, "lbLicenseInfo");
			this.lbLicenseInfo.Name = "lbLicenseInfo";
			// 
			// CmdSearch
			// 
			resources.ApplyResources(this.CmdSearch, "CmdSearch");
			this.CmdSearch.BackColor = System.Drawing.Color.FromArgb(13, 94, 164);
			this.CmdSearch.ForeColor = System.Drawing.Color.White;
			this.CmdSearch.Name = "CmdSearch";
			this.CmdSearch.UseVisualStyleBackColor = true;
			this.CmdSearch.Click += new System.EventHandler(this.CmdSearch_Click);
			// 
			// Cmd10Days
			// 
			resources.ApplyResources(this.Cmd10Days, "Cmd10Days");
			this.Cmd10Days.BackColor = System.Drawing.Color.FromArgb(13, 94, 164);
			this.Cmd10Days.ForeColor = System.Drawing.Color.White;
			this.Cmd10Days.Name = "Cmd10Days";
			this.Cmd10Days.UseVisualStyleBackColor = false;
			this.Cmd10Days.Click += new System.EventHandler(this.Cmd10Days_Click);
			// 
			// CmdResetDemoTimeBounds
			// 
			resources.ApplyResources(this.CmdResetDemoTimeBounds, "CmdResetDemoTimeBounds");
			this.CmdResetDemoTimeBounds.BackColor = System.Drawing.Color.FromArgb(13, 94, 164);
			this.CmdResetDemoTimeBounds.ForeColor = System.Drawing.Color.White;
			this.CmdResetDemoTimeBounds.Name = "CmdResetDemoTimeBounds";
			this.CmdResetDemoTimeBounds.UseVisualStyleBackColor = false;
			this.CmdResetDemoTimeBounds.Click += new System.EventHandler(this.ResetDemoTimeBounds_Click);
			// 
			// CmdLicenseManager
			// 
			resources.ApplyResources(this.CmdLicenseManager, "CmdLicenseManager");
			this.CmdLicenseManager.BackColor = System.Drawing.Color.FromArgb(13, 94, 164);
			this.CmdLicenseManager.ForeColor = System.Drawing.Color.White;
			this.CmdLicenseManager.Name = "CmdLicenseManager";
			this.CmdLicenseManager.UseVisualStyleBackColor = true;
			this.CmdLicenseManager.Click += new System.EventHandler(this.CmdLicenseManager_Click);
			// 
			// CmdDeleteSystemLicense
			// 
			resources.ApplyResources(this.CmdDeleteSystemLicense, "CmdDeleteSystemLicense");
			this.CmdDeleteSystemLicense.BackColor = System.Drawing.Color.FromArgb(13, 94, 164);
			this.CmdDeleteSystemLicense.FlatAppearance.BorderSize = 0;
			this.CmdDeleteSystemLicense.ForeColor = System.Drawing.Color.White;
			this.CmdDeleteSystemLicense.Name = "CmdDeleteSystemLicense";
			this.CmdDeleteSystemLicense.UseVisualStyleBackColor = false;
			this.CmdDeleteSystemLicense.Click += new System.EventHandler(this.CmdDeleteSystemLicense_Click);
			// 
			// LicenceView
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.CmdDeleteSystemLicense);
			this.Controls.Add(this.CmdLicenseManager);
			this.Controls.Add(this.CmdResetDemoTimeBounds);
			this.Controls.Add(this.Cmd10Days);
			this.Controls.Add(this.CmdSearch);
			this.Controls.Add(this.lbLicenseInfo);
			this.Controls.Add(this.lbLicenseOwner);
			this.Controls.Add(this.DGVData);
			this.Name = "LicenceView";
			this.Load += new System.EventHandler(this.UcLicense_Load);
			((System.ComponentModel.ISupportInitialize)(this.DGVData)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
