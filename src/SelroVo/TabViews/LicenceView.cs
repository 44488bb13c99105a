/*
 * Shows the installed system licence: an owner line, the last update date, an optional maintenance
 * end date and a grid of licensed programs. On load the five grid columns are added, then InitData
 * builds a fresh licence object, fills both labels and calls ShowLicenceData to fill the rows.
 * Every button goes through ActionClick. The delete, unlock and demo-reset actions first pass a
 * password check and report their result in a message box. After a successful licence file search,
 * InitData runs again so the view shows the newly installed licence.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zennelia.Common;
using Zennelia.Security;
using SelroVo.Controls;
using SelroVo.Controls.DataGridView;
using SelroVo.Helper;
using SelroVo.IO;
using Files=SelroVo.IO.Files;

namespace SelroVo.TabViews
{
	// ReSharper disable once InconsistentNaming
	public partial class LicenceView : UserControl,IZenneliaUserControl
	{
		/// <summary>
		/// Replaced on every InitData call. ShowLicenceData reads it and runs only from InitData,
		/// after it has been set.
		/// </summary>
		private ZenneliaLicence _systemLicense;

		/// <summary>
		/// Rows are added by position, so the order of these columns at creation must match the
		/// argument order in DGVData.Rows.Add.
		/// </summary>
		private const string ColProductShortName = "productShortName";
		private const string ColProductLongName = "productLongName";
		private const string ColRuntimeVersion = "rVersion";
		private const string ColPurchasedVersion = "pVersion";
		private const string ColLicenseCount =  "licenseCount";

		#region init

		public LicenceView()
		{
			InitializeComponent();
		}

		private void UcLicense_Load(object sender, EventArgs e)
		{
			SetToolTipToButtons();
			this.DGVData.BackColor = System.Drawing.Color.White;
			DGVData.Columns.Add(ColProductShortName, Properties.Resources.Program);
			DGVData.Columns.Add(ColProductLongName, Properties.Resources.Description);
			DGVData.Columns.Add(ColRuntimeVersion, Properties.Resources.Version);
			DGVData.Columns.Add(ColPurchasedVersion, Properties.Resources.PurchasedVersion);
			DGVData.Columns.Add(ColLicenseCount, Properties.Resources.Licenses);
			// Only the description column fills the leftover width; the others are sized by
			// AutoResizeColumns after the rows are loaded.
			GridFunctions.SetColumnAutosize(DGVData, ColProductLongName,DataGridViewAutoSizeColumnMode.Fill);
			// Runs last because ShowLicenceData needs all five columns to exist before it adds its
			// five-value rows.
			InitData();
		}
		public void InitData()
		{
			// A new object is built on each call, so calling InitData again after a licence
			// install shows the updated data.
			_systemLicense = new ZenneliaLicence(true);
			lbLicenseOwner.Text = string.Format(Properties.Resources.LicenseOwnerAndNumber, _systemLicense.CustomerName, _systemLicense.CustomerId);
			LicenseData lic= _systemLicense.CustomerLicense;
			// Without a readable system licence there are no dates to show (ShowLicenceData then
			// lists no rows either).
			lbLicenseInfo.Text = lic == null ? string.Empty : string.Format(Properties.Resources.LicenseCreatedAndUpdatedNew,lic.LastUpdateDate.ToLongDateString());
			// Only when the licence's IsSSV flag is set is the maintenance end date appended to
			// the same label.
			if (lic != null && lic.IsSSV)
			{
				lbLicenseInfo.Text += string.Format(Properties.Resources.MaintenanceActivatedUntil ,_systemLicense.ServiceAutoUpdateUntil.ToShortDateString());
			}

			// Stays disabled when there is no licence or when the licence method is anything other
			// than Active or LocalNetwork. lic and _systemLicense.CustomerLicense are the same
			// object here.
			CmdLicenseManager.Enabled = lic != null && (_systemLicense.CustomerLicense.NewLicenseMethod == NewLicenseMethod.Active ||
										_systemLicense.CustomerLicense.NewLicenseMethod == NewLicenseMethod.LocalNetwork);

			ShowLicenceData();
		}

		public string GetTitle()
		{
			return Properties.Resources.LicenceSettingsTitle;
		}

		#endregion

		#region ShowData

		private void ShowLicenceData()
		{
			// Returns before Rows.Clear, so with no licence any rows already in the grid stay as
			// they were.
			if (this._systemLicense.CustomerLicense == null)
			{
				return;
			}

			DGVData.Rows.Clear();

			// The result may be null; the null-conditional lookup below then finds no program, and
			// each row falls back to the licence entry's own name and description.
			var programs = FLKeys.Read(Directories.GetInstalledReleaseFolder());

			// Entries whose Key is 20000 are skipped. Sorting uses the licence entry's Name, even
			// when the shown name comes from the installed program.
			foreach (var item in this._systemLicense.CustomerLicense.GetLicenses().Where(c => c.Key != 20000).OrderBy(c => c.Name))
			{
					string description=null;
					string name = null;

					BaseProgram prog = programs?.FirstOrDefault(c => c.Key == item.Key);
					if (prog != null)
					{
						description = prog.Description;
						name = prog.Name;
					}
					// Each field falls back on its own. For example, if a program is found with a
					// name but an empty description, the name comes from the program and the
					// description from the licence entry.
					if (string.IsNullOrEmpty(description))
					{
						description = item.Description;
					}
					if (string.IsNullOrEmpty(name))
					{
						name = item.Name;
					}

					DGVData.Rows.Add(name,
										description,
										item.Version,
										item.PurchaseVersion,
										item.CountLicenses);
			}

			DGVData.AutoResizeColumns();
		}

		#endregion

		#region ButtonClick

		enum Action
		{
			Searchlicense,
			CheckSuspened10Days,
			DeleteSystemlicense,
			DeleteDemoTimeBound,
			LicenseManager
		}

		/// <summary>
		/// If the password check fails, the three protected actions return without any message. The
		/// delete-demo case passes 1 as the second argument where the others pass 0.
		/// </summary>
		private void ActionClick(Action actionIndex)
		{
			string info;

			switch (actionIndex)
			{
				case Action.DeleteSystemlicense:
					if (!LicenseFunctions.ChecKZenneliaTempPassword(false,0,this))
					{
						return;
					}

					string filename = LicenseFunctions.SystemLicenseFilename(); 
					Files.DeleteFile(filename);
					Directories.DeleteDirectory(LicenseFunctions.GetZenneliaLicenseTempPath());

					// Success is judged by whether the licence file still exists afterwards, not
					// by a return value from the delete calls.
					info = (!File.Exists(filename)) ? Properties.Resources.SystemLicenseDeletedZenneliaSuspended : Properties.Resources.SystemLicenseNotDeleted + Properties.Resources.PossiblyRightsMissing;
					MessageBox.Show(this, info);
					break;

				case Action.CheckSuspened10Days:
					if (!LicenseFunctions.ChecKZenneliaTempPassword(false, 0, this))
					{
						return;
					}
					bool ok=LicenseFunctions.UnlockLicense(10);
					info = ok ? Properties.Resources.SystemlicenseUnlockedFor10Days : Properties.Resources.SystemLicenseNotUnlocked + Properties.Resources.PossiblyRightsMissing;
					MessageBox.Show(this, info);
					break;

				case Action.DeleteDemoTimeBound:
					if (!LicenseFunctions.ChecKZenneliaTempPassword(false, 1, this))
					{
						return;
					}
					bool ok2 = LicenseFunctions.DeleteDemoLicenseFiles();
					info = ok2 ? Properties.Resources.TryOutTimeBoundDeletedTryOutUsable : Properties.Resources.TryOutTimeBoundNotDeleted + Properties.Resources.PossiblyRightsMissing;
					MessageBox.Show(this, info);
					break;
				// The view reloads only when the search returns true, meaning a licence was
				// installed or the same licence was already present.
				case Action.Searchlicense:
					if (SearchLicenceFile())
					{
						InitData();
					}
					break;
				case Action.LicenseManager:
					LicenseFunctions.StartLicenseManagement(this);
					break;
			}
		}

		/// <summary>
		/// Returns false with no message when the dialog gives an empty path. A path that does not
		/// exist shows the missing-file text. A status not listed in the switch leaves info empty,
		/// and an empty message box is then shown.
		/// </summary>
		public static bool SearchLicenceFile()
		{
			string newlicence=LicenseFunctions.GetLicenceFromDialog();
			if (string.IsNullOrEmpty(newlicence))
			{
				return false;
			}

			string info=Properties.Resources.LicenseFileNotInstalledFileMissing;
			if (File.Exists(newlicence))
			{
				info = string.Empty;
				switch (LicenseFunctions.UpdateAndInstallSystemLicense(newlicence, null))
				{
					case LicenceStatus.OK:
						// Only a newly installed licence removes the demo message;
						// SameLicenceInstalled returns true without doing so.
						Dialogs.DemoLicenceInfo.RemoveDemoMessage();
						return true;
					case LicenceStatus.SameLicenceInstalled:
						return true;
					case LicenceStatus.InvalidCustomerNumber:
						info = Properties.Resources.LicenseInstallFailed + Environment.NewLine + Properties.Resources.CustomerNumbersDoesNotMatch;
						break;
					case LicenceStatus.NewLicenseIsOlder:
						info = Properties.Resources.LicenseInstallFailed + Environment.NewLine + Properties.Resources.LicenseOutOfTime;
						break;
					case LicenceStatus.OldLicenseWasUpdated:
						info = Properties.Resources.LicenseInstallFailed + Environment.NewLine + Properties.Resources.LicenseWasUpdatedLaterThanThisLicense;
						break;
					case LicenceStatus.OldLicenseWasActivated:
						info = Properties.Resources.LicenseInstallFailed + Environment.NewLine + Properties.Resources.LicenseWasActivatedLaterThanThisLicense;
						break;
					case LicenceStatus.ErrorReadingSystemLicence:
						info = Properties.Resources.LicenseInstallFailed + Environment.NewLine + Properties.Resources.ErrorReadingSystemLicence;
						break;
					case LicenceStatus.ErrorReadingNewLicence:
						info =  Properties.Resources.LicenseInstallFailed + Environment.NewLine + Properties.Resources.ErrorReadingNewLicence;
						break;
				}
			}
			// Shown without an owner window because the method is static and has no control to
			// pass.
			MessageBox.Show(info);
			return false;
		}

		private void CmdSearch_Click(object sender, EventArgs e)
		{
			ActionClick(Action.Searchlicense);
		}

		private void Cmd10Days_Click(object sender, EventArgs e)
		{
			ActionClick(Action.CheckSuspened10Days);
		}

		private void ResetDemoTimeBounds_Click(object sender, EventArgs e)
		{
			ActionClick(Action.DeleteDemoTimeBound);
		}

		private void CmdLicenseManager_Click(object sender, EventArgs e)
		{
			ActionClick(Action.LicenseManager);
		}

		private void CmdDeleteSystemLicense_Click(object sender, EventArgs e)
		{
			ActionClick(Action.DeleteSystemlicense);
		}

		#endregion
		
		#region Buttons, Buttonstate
		private void SetToolTipToButtons()
		{
			// A new ToolTip is created each time the control loads. The three password-protected
			// buttons get the extra password-required line.
			var tooltip=new ToolTip();

			tooltip.SetToolTip(CmdSearch,Properties.Resources.SearchLicenseFileOnDisk);
			tooltip.SetToolTip(CmdLicenseManager ,Properties.Resources.StartLicenseManager);
			tooltip.SetToolTip(Cmd10Days ,Properties.Resources.SuspendLicenseCheckFor10Days + Environment.NewLine + Properties.Resources.PasswordHotlineRequired);
			tooltip.SetToolTip(CmdResetDemoTimeBounds , Properties.Resources.InitializeDemoTimeBounds + Environment.NewLine + Properties.Resources.PasswordHotlineRequired);
			tooltip.SetToolTip(CmdDeleteSystemLicense,Properties.Resources.DeleteSystemLicenseInstallAnyOtherLicense + Environment.NewLine + Properties.Resources.PasswordHotlineRequired);
		}

		private void DGVData_SelectionChanged(object sender, EventArgs e)
		{
			// Clearing the selection on every change means no row ever stays highlighted, so the
			// grid works as display only.
			DGVData.ClearSelection();
		}
		#endregion
	}
}
