// Stand-in for TX Text Control (third-party word-processing control): no document engine; the
// loaded template is shown as plain text.
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace TXTextControl.WPF
{
    /// <summary>
    /// Read-only text box holding the loaded template as UTF-8 text.
    /// </summary>
    public class TextControl : TextBox
    {
        public TextControl()
        {
            IsReadOnly = true;
            TextWrapping = TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public void Load(byte[] data, BinaryStreamType streamType, LoadSettings settings)
        {
            Text = data == null ? "" : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Prints the control as it is shown; with showDialog the printer is chosen first.
        /// </summary>
        public void Print(string documentName, bool showDialog)
        {
            PrintDialog dlg = new PrintDialog();
            if (showDialog && dlg.ShowDialog() != true) return;
            dlg.PrintVisual(this, documentName);
        }
    }

    /// <summary>
    /// Empty bar.
    /// </summary>
    public class StatusBar : Control
    {
    }

    /// <summary>
    /// Empty bar.
    /// </summary>
    public class RulerBar : Control
    {
    }
}
