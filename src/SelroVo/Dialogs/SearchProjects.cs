/*
 * Shows the project list from the project database in a list view and filters it by name or GID.
 * The list is loaded once, on the first search, and every later search only filters that cached
 * copy again. The first search runs when the dialog is shown. After that, a search runs on each
 * button click, and Enter also triggers it through AcceptButton.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelroVo.Database;
using SelroVo.Models;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Sucht Projekte der Projektdatenbank (Tabelle projects) nach Namen oder GID.
    /// </summary>
    public class SearchProjects : Form
    {
        private readonly TextBox _tbSearch;
        private readonly ListView _lvProjects;
        private readonly Label _lblStatus;
        /// <summary>
        /// Null until the first load succeeds. After a failed load it stays null, so the next
        /// search tries to load again.
        /// </summary>
        private List<Project> _projects;

        public SearchProjects()
        {
            Text = Properties.Resources.SearchProjects;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(560, 400);
            _tbSearch = new TextBox { Name = "_tbSearch", Location = new Point(12, 12), Size = new Size(440, 22), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var search = new Button { Name = "_btnSearch", Text = "Suchen", Location = new Point(464, 10), Size = new Size(84, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            _lvProjects = new ListView
            {
                Name = "_lvProjects", View = View.Details, FullRowSelect = true, Location = new Point(12, 44), Size = new Size(536, 318),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            _lvProjects.Columns.Add("Name", 300);
            _lvProjects.Columns.Add("GID", 220);
            _lblStatus = new Label { Name = "_lblStatus", Location = new Point(12, 372), Size = new Size(536, 20), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            // The Click handler and AcceptButton both lead here, so Enter in the search box
            // searches too.
            search.Click += (s, e) => Search();
            Controls.AddRange(new Control[] { _tbSearch, search, _lvProjects, _lblStatus });
            AcceptButton = search;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Runs the first search here rather than in the constructor, so the status label and
            // list are on screen before the database is queried.
            Search();
        }

        private void Search()
        {
            // Loads the project list only once per dialog. On an exception, only the message is
            // shown and the list stays empty.
            if (_projects == null)
            {
                try
                {
                    _projects = CommonFunctions.GetZenneliaProjectList();
                }
                catch (Exception ex)
                {
                    _lblStatus.Text = ex.Message;
                    return;
                }
            }
            var text = _tbSearch.Text.Trim();
            // An empty or all-blank search text matches every project. Names are compared by
            // current culture and GIDs ordinally, both ignoring case, and a null name or GID
            // counts as empty. For example, "ab" matches the name "Labor" or a GID containing
            // "AB".
            var found = _projects.Where(p => text.Length == 0
                                             || (p.Name ?? "").IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0
                                             || (p.Gid ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => p.Name).ToList();
            // BeginUpdate/EndUpdate hold back repainting while the items are replaced.
            _lvProjects.BeginUpdate();
            _lvProjects.Items.Clear();
            foreach (var project in found)
            {
                _lvProjects.Items.Add(new ListViewItem(new[] { project.Name, project.Gid }));
            }
            _lvProjects.EndUpdate();
            // Shows matches against the total, for example "3 / 120".
            _lblStatus.Text = found.Count + " / " + _projects.Count;
        }
    }
}
