/*
 * Lists each database from the connection XML with its connection, file, folder and a status
 * column that starts empty. LoadDatabases rereads both lists and refills the view, and each row
 * keeps its DatabaseInfo in Tag. The check and open-folder actions reuse the loaded connection
 * list. The two actions that change stored connections or files reload afterwards, so the view
 * matches what is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelroVo.Database;
using SelroVo.Helper;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Datenbanken und ihre Ordner aus der Verbindungsliste (Connections.XML): prüfen, Ordner
    /// öffnen, die Verbindung einer Datenbank für alle übernehmen, SQLCE 3.5 auf 4.0 heben.
    /// </summary>
    public class DatabaseContent : Form
    {
        private readonly ListView _lvDatabases;
        private List<ConnectionInfo> _connections;
        private List<DatabaseInfo> _databases;

        public DatabaseContent()
        {
            Text = Properties.Resources.DatabaseFoldersAdministration;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(720, 380);
            _lvDatabases = new ListView
            {
                Name = "_lvDatabases", View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false,
                Location = new Point(12, 12), Size = new Size(696, 318), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            foreach (var column in new[] { "Datenbank", "Verbindung", "Datei", "Ordner", "Status" })
            {
                // The folder column is 220 pixels wide and all other columns are 110.
                _lvDatabases.Columns.Add(column, column == "Ordner" ? 220 : 110);
            }
            var buttons = new[]
            {
                CreateButton("_btnCheck", "Prüfen", CheckAll),
                CreateButton("_btnFolder", "Ordner öffnen", OpenFolder),
                CreateButton("_btnConnectAll", "Verbindung für alle", ConnectAll),
                CreateButton("_btnUpgrade", "SQLCE 3.5 → 4.0", Upgrade)
            };
            for (var i = 0; i < buttons.Length; i++)
            {
                // Buttons sit 140 pixels apart, at x = 12, 152, 292 and 432.
                buttons[i].Location = new Point(12 + i * 140, 342);
            }
            Controls.Add(_lvDatabases);
            Controls.AddRange(buttons);
            LoadDatabases();
        }

        private Button CreateButton(string name, string text, Action action)
        {
            var button = new Button { Name = name, Text = text, Size = new Size(132, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            button.Click += (s, e) => action();
            return button;
        }

        private void LoadDatabases()
        {
            var list = XmlFunctions.ReadConnectionsAndDatabasesFromXml();
            _connections = list.Item1;
            _databases = list.Item2;
            _lvDatabases.Items.Clear();
            foreach (var db in _databases)
            {
                var cn = CommonFunctions.GetConnectionFromDatabase(db, _connections, false);
                var file = CommonFunctions.GetDataBaseFileForDb(cn, db);
                // A database without a resolved connection, or with an alias connection, shows no
                // folder. The fifth cell (index 4) stays empty until CheckAll fills it.
                var item = new ListViewItem(new[]
                {
                    db.PublicName, cn?.PublicName ?? string.Empty, CommonFunctions.GetDatabaseFileName(cn, db) ?? string.Empty,
                    cn == null || cn.UseAlias ? string.Empty : Path.GetDirectoryName(file), string.Empty
                }) { Tag = db };
                _lvDatabases.Items.Add(item);
            }
        }

        /// <summary>
        /// Null when nothing is selected. MultiSelect is off, so at most one row can be selected.
        /// </summary>
        private DatabaseInfo Selected => _lvDatabases.SelectedItems.Count > 0 ? (DatabaseInfo)_lvDatabases.SelectedItems[0].Tag : null;

        private void CheckAll()
        {
            Cursor = Cursors.WaitCursor;
            foreach (ListViewItem item in _lvDatabases.Items)
            {
                var db = (DatabaseInfo)item.Tag;
                var cn = CommonFunctions.GetConnectionFromDatabase(db, _connections, false);
                // Rows are checked one after another on the UI thread under a wait cursor. A
                // database without a connection shows "-"; any other shows the check result's
                // ToString.
                item.SubItems[4].Text = cn == null ? "-" : CommonFunctions.CheckUsabilityForOneDatabase(cn, db).ToString();
            }
            Cursor = Cursors.Default;
        }

        private void OpenFolder()
        {
            var db = Selected;
            var cn = db == null ? null : CommonFunctions.GetConnectionFromDatabase(db, _connections, false);
            // Does nothing without a selection, without a connection, or for an alias connection,
            // since none of these has a folder to open.
            if (cn == null || cn.UseAlias)
            {
                return;
            }
            Common.StartExplorer(Path.GetDirectoryName(CommonFunctions.GetDataBaseFileForDb(cn, db)));
        }

        private void ConnectAll()
        {
            var db = Selected;
            // Needs a selected database that has a connection guid to copy to the others. The list
            // is reread afterwards to show the changed connections.
            if (db == null || string.IsNullOrEmpty(db.ConnectionGuid))
            {
                return;
            }
            CommonFunctions.SetConnectionToAllDatabases(db.ConnectionGuid);
            LoadDatabases();
        }

        private void Upgrade()
        {
            CommonFunctions.UpgradeCE();
            // The upgrade can change database files, so the view is rebuilt from the XML
            // afterwards.
            LoadDatabases();
        }
    }
}
