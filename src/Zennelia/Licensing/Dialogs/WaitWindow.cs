using System.Windows;
using System.Windows.Controls;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// WPF-Fenster "Lizenz wird geprüft", solange eine Prüfung mit Besitzerfenster läuft.
    /// </summary>
    public class WaitWindow : Window
    {
        public WaitWindow(string title, string text)
        {
            Helper.Common.SetApplication();
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Content = new TextBlock { Text = text, Margin = new Thickness(24), MinWidth = 240 };
        }
    }
}
