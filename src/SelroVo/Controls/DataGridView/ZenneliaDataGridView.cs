/*
 * Preconfigures a grid with a white background, gray horizontal lines only between rows, and
 * whole-row selection. All of it is set in the constructor, so every instance looks the same
 * without further setup.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Controls.DataGridView
{
    /// <summary>
    /// Tabelle im Stil der Verwaltung: weißer Grund, nur waagrechte Linien, ganze Zeilen.
    /// </summary>
    public class ZenneliaDataGridView : System.Windows.Forms.DataGridView
    {
        public ZenneliaDataGridView()
        {
            BackgroundColor = Color.White;
            BorderStyle = BorderStyle.None;
            CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            GridColor = Color.Gainsboro;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Header visual styles are turned off so the header colors set below take effect
            // instead of the system theme.
            EnableHeadersVisualStyles = false;
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            ColumnHeadersDefaultCellStyle.BackColor = Color.WhiteSmoke;
            ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            // Selected rows keep the white background and black text, so a selection shows no
            // colored highlight.
            DefaultCellStyle.SelectionBackColor = Color.White;
            DefaultCellStyle.SelectionForeColor = Color.Black;
        }
    }
}
