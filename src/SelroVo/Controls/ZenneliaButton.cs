using System.Windows.Forms;

namespace SelroVo.Controls
{
    /// <summary>
    /// Flache Schaltfläche im Stil der Verwaltung; Farben setzt der Designer der Ansicht.
    /// </summary>
    public class ZenneliaButton : Button
    {
        public ZenneliaButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            Cursor = Cursors.Hand;
        }
    }
}
