/*
 * Builds a fixed dialog of four read-only label/text rows: machine name, IPv4 addresses, sync
 * service port and user name. All values are gathered once in the constructor, so the DNS lookup
 * and the connection file read happen when the form is created.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using SelroVo.Database;
using SelroVo.Helper;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Anmeldedaten für StaticsToGo: Server (dieser Rechner und seine Adressen), Port des
    /// Sync-Dienstes aus der Verbindung der Projektdatenbank und der Benutzer.
    /// </summary>
    public class StaticsToGoLoginData : Form
    {
        public StaticsToGoLoginData()
        {
            Text = Properties.Resources.ShowStaticsToGoLoginData;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 180);
            // Each value is fetched here, while the form is being built. An exception from the
            // port or user lookup escapes the constructor.
            var rows = new[]
            {
                Tuple.Create("Server", System.Environment.MachineName),
                Tuple.Create("IP", GetAddresses()),
                Tuple.Create("Port", GetSyncServerPort()),
                Tuple.Create("Benutzer", Common.GetUserName())
            };
            // Rows are spaced 30 pixels apart. The four rows end above the OK button at y 144, and
            // each text box gets a name such as "_tbPort".
            for (var i = 0; i < rows.Length; i++)
            {
                Controls.Add(new Label { Text = rows[i].Item1 + ":", Location = new Point(12, 14 + i * 30), Size = new Size(90, 22) });
                Controls.Add(new TextBox { Name = "_tb" + rows[i].Item1, Text = rows[i].Item2, ReadOnly = true, Location = new Point(108, 12 + i * 30), Size = new Size(300, 22) });
            }
            var close = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(328, 144), Size = new Size(80, 26) };
            Controls.Add(close);
            // The same button is both accept and cancel, so Enter and Esc both close with OK.
            AcceptButton = CancelButton = close;
        }

        private static string GetAddresses()
        {
            try
            {
                return string.Join(", ", Dns.GetHostAddresses(Dns.GetHostName())
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)));
            }
            catch (SocketException)
            {
                // A failed name lookup leaves the field empty instead of stopping the dialog.
                return string.Empty;
            }
        }

        private static string GetSyncServerPort()
        {
            // Item1 holds the connections and Item2 the databases read from the XML file.
            var list = XmlFunctions.ReadConnectionsAndDatabasesFromXml();
            var db = CommonFunctions.GetZenneliaDb(list.Item2);
            var cn = db == null ? null : CommonFunctions.GetConnectionFromDatabase(db, list.Item1, false);
            // Empty when no project database or no matching connection is found.
            return cn?.SyncServerPort.ToString() ?? string.Empty;
        }
    }
}
