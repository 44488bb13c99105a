using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zennelia.Licensing.Common;
using Zennelia.Licensing.Common.LocalNetworkServiceReference;
using Zennelia.Licensing.Dialogs.Properties;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// Lizenzverwaltung des lokalen Netzwerk-Lizenzservers: Kunde, Zustand des Dienstes und die Lizenzprüfungen,
    /// je Programm zusammengefasst oder alle, mit Suche.
    /// </summary>
    internal class LocalLicencesOverview : Form
    {
        private readonly LocalLicenceBackendServiceCallback _callback = new LocalLicenceBackendServiceCallback();
        private readonly Label _customer = new Label { Dock = DockStyle.Top, Height = 22 };
        private readonly Label _state = new Label { Dock = DockStyle.Bottom, Height = 22 };
        private readonly TextBox _search = new TextBox { Width = 250 };
        private readonly CheckBox _all = new CheckBox { Text = Resources.All, AutoSize = true };
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        private LocalLicenceBackendServiceClient _client;
        private List<LicenceDataItem> _items = new List<LicenceDataItem>();

        internal LocalLicencesOverview()
        {
            Text = Resources.LicenceManager;
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterParent;

            var searchPanel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
            searchPanel.Controls.Add(new Label { Text = Resources.LicenceManagmentSearch, AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            searchPanel.Controls.Add(_search);
            searchPanel.Controls.Add(_all);

            _grid.Columns.Add("Program", Resources.Program);
            _grid.Columns.Add("Count", Resources.Count);
            _grid.Columns.Add("Date", Resources.Date);
            _grid.Columns.Add("CheckDate", Resources.CheckDate);
            _grid.Columns.Add("State", Resources.State);

            Controls.Add(_grid);
            Controls.Add(searchPanel);
            Controls.Add(_customer);
            Controls.Add(_state);

            _search.TextChanged += (s, e) => ShowItems();
            _all.CheckedChanged += (s, e) => LoadItems();
            _callback.StateChanged += Callback_StateChanged;
            Load += (s, e) => Connect();
        }

        internal DataGridView Grid => _grid;

        private void Connect()
        {
            _client = Connection.GetLocalNetworkClient("", _callback);
            if (_client == null)
            {
                _state.Text = Resources.LocalNetworkServerNotavailable;
                return;
            }

            try
            {
                var customer = _client.GetCustomerData();
                _customer.Text = customer == null ? "" : customer.CustomerNumber + " " + customer.Name;
                _state.Text = _client.GetServiceState().ToString();
                _client.InitLocalBackendServiceAdminCallback();
                LoadItems();
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Error, ex.ToString());
                _state.Text = Resources.LocalNetworkServerNotavailable;
            }
        }

        private void LoadItems()
        {
            if (_client == null)
            {
                return;
            }

            try
            {
                _items = (_all.Checked ? _client.GetLicenceChecks() : _client.GetGroupedLicenceChecks()) ?? new List<LicenceDataItem>();
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Error, ex.ToString());
                _items = new List<LicenceDataItem>();
            }

            ShowItems();
        }

        private void ShowItems()
        {
            _grid.Rows.Clear();
            foreach (var item in _items.Where(c => _search.Text.Length == 0
                                                   || (c.ProgramName ?? "").IndexOf(_search.Text, StringComparison.OrdinalIgnoreCase) >= 0
                                                   || (c.MachineName ?? "").IndexOf(_search.Text, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                _grid.Rows.Add(item.ProgramName, item.Count, item.Date, item.CheckDate, item.State);
            }
        }

        private void Callback_StateChanged(object sender, KeyValuePair<ServiceState, string> state)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(() => _state.Text = state.Key + " " + state.Value));
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _callback.StateChanged -= Callback_StateChanged;
            // Abbrechen statt Schließen: eine noch offene Zustandsmeldung des Servers hält Close sonst bis zum Timeout auf.
            _client?.Abort();

            base.OnFormClosed(e);
        }
    }
}
