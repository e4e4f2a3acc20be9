// Stand-in for MahApps.Metro (third-party UI library): MetroWindow is a plain WPF Window here.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Window base of the client's windows; no Metro styling.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
