/*
 * Shows the connected dongles, each with the programs of its licence file, as a fully expanded
 * tree in a window; the constructor hands its list to CreateTree and docks the resulting tree over
 * the whole client area.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennelia.Licensing.Dialogs.Properties;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// Angeschlossene Dongles mit den Programmen ihrer Lizenzdatei.
    /// </summary>
    internal class DongleInformation : Form
    {
        internal DongleInformation(List<KeyValuePair<string, List<string>>> dongles)
        {
            Text = Resources.LicenceInfo;
            ClientSize = new Size(420, 300);
            ShowInTaskbar = false;
            var tree = CreateTree(dongles, Resources.DongleLicenceCheck);
            tree.Dock = DockStyle.Fill;
            Controls.Add(tree);
        }

        /// <summary>
        /// Ein Knoten je Gerät bzw. Arbeitsplatz mit seinen Programmen; ohne Einträge der Hinweis "keine Lizenz".
        /// </summary>
        internal static TreeView CreateTree(List<KeyValuePair<string, List<string>>> items, string title)
        {
            // The title becomes both the tree's Name and the text of its single root node.
            var tree = new TreeView { Name = title };
            var root = tree.Nodes.Add(title);
            foreach (var item in items)
            {
                var node = root.Nodes.Add(item.Key);
                item.Value.ForEach(c => node.Nodes.Add(c));
            }

            // The placeholder depends only on the outer list; a dongle whose program list is empty
            // still appears, just without children.
            if (items.Count == 0)
            {
                root.Nodes.Add(Resources.NoLicenceFound);
            }

            tree.ExpandAll();
            return tree;
        }
    }
}
