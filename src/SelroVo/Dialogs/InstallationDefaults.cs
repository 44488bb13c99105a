/*
 * Shows five machine-wide settings as name/value rows read from the local-machine settings, and
 * lets the user edit only the value column. OK writes back just the values that differ from what
 * is stored, then closes with OK. Cancel closes without writing anything.
 */
using System.Drawing;
using System.Windows.Forms;
using SelroVo.Registry;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Vorgaben der Installation für alle Benutzer (HKLM ...\Globals\Settings): Dezimalzeichen,
    /// Speichern unter, Vorlage, OpenGL-Hardware, Ausgabesprache.
    /// </summary>
    public class InstallationDefaults : Form
    {
        /// <summary>
        /// Sets the rows and their order. The same names sit in column 0 and serve as the value
        /// names written in Save.
        /// </summary>
        private static readonly string[] Values =
        {
            Constants.RegItemDecimalPoint, Constants.RegItemSaveAs, Constants.RegItemUseTemplate,
            Constants.RegItemOpenGLUseHardware, Constants.RegItemLanguageOut
        };

        private readonly DataGridView _grid;

        public InstallationDefaults()
        {
            Text = Properties.Resources.ZenneliaConfiguration;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 240);
            _grid = new DataGridView
            {
                Name = "_grid", Location = new Point(12, 12), Size = new Size(396, 180), AllowUserToAddRows = false,
                AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _grid.Columns.Add("name", "Wert");
            _grid.Columns.Add("value", "Vorgabe");
            // The name column stays read-only because Save uses its text as the setting name to
            // write.
            _grid.Columns[0].ReadOnly = true;
            foreach (var value in Values)
            {
                _grid.Rows.Add(value, Functions.GetZenneliaLmSettings(value));
            }
            var ok = new Button { Name = "_btnOk", Text = "OK", Location = new Point(236, 204), Size = new Size(80, 26) };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(328, 204), Size = new Size(80, 26) };
            ok.Click += (s, e) => Save();
            Controls.AddRange(new Control[] { _grid, ok, cancel });
            CancelButton = cancel;
        }

        private void Save()
        {
            // EndEdit commits a cell that is still being edited; without it, that last change
            // would be missing from Value.
            _grid.EndEdit();
            foreach (DataGridViewRow row in _grid.Rows)
            {
                var name = (string)row.Cells[0].Value;
                // A null cell counts as empty and is compared with a missing setting read as
                // empty. An unset value left blank is therefore not written.
                var value = row.Cells[1].Value?.ToString() ?? string.Empty;
                if (value != (Functions.GetZenneliaLmSettings(name) ?? string.Empty))
                {
                    Functions.SetZenneliaLMSettings(name, value);
                }
            }
            // The OK button has no DialogResult of its own, so the dialog closes only here, after
            // every write is done.
            DialogResult = DialogResult.OK;
        }
    }
}
