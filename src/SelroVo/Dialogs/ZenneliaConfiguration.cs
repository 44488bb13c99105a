using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelroVo.Controls;
using SelroVo.TabViews;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Konfigurationsdialog. Seine Seiten tragen als Name einen der Constants.Tab*-Werte; StartTab
    /// wählt die Seite, mit oder ohne führendes "/" ("/service" aus der Befehlszeile, "release" aus
    /// dem Hinweis der Infokachel). Ein Name ohne Ansicht öffnet die erste Seite.
    /// </summary>
    public class ZenneliaConfiguration : Form
    {
        private readonly TabControl _tabs;

        public string StartTab { get; set; }

        public ZenneliaConfiguration()
        {
            Text = Properties.Resources.ZenneliaConfiguration;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(820, 560);
            _tabs = new TabControl { Name = "_tabs", Dock = DockStyle.Fill };
            AddView(Constants.TabRelease, new InstallationsView());
            AddView(Constants.TabService, new ServiceView());
            AddView(Constants.TabLicense, new LicenceView());
            _tabs.SelectedIndexChanged += (s, e) => RefreshSelectedView();
            Controls.Add(_tabs);
        }

        private void AddView(string name, UserControl view)
        {
            var page = new TabPage(((IZenneliaUserControl)view).GetTitle()) { Name = name, BackColor = Color.White };
            view.Dock = DockStyle.Fill;
            page.Controls.Add(view);
            _tabs.TabPages.Add(page);
        }

        /// <summary>
        /// Beim ersten Anzeigen lädt die Ansicht ihre Daten selbst (Load); beim Zurückkehren auf
        /// die Seite werden sie neu geladen.
        /// </summary>
        private void RefreshSelectedView()
        {
            var view = _tabs.SelectedTab?.Controls.OfType<UserControl>().FirstOrDefault();
            if (view != null && view.Created)
            {
                ((IZenneliaUserControl)view).InitData();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var tab = StartTab?.TrimStart('/');
            if (!string.IsNullOrEmpty(tab) && _tabs.TabPages.ContainsKey(tab))
            {
                _tabs.SelectedTab = _tabs.TabPages[tab];
            }
        }
    }
}
