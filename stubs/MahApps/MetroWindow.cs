// Stand-in for MahApps.Metro's MetroWindow (MahApps.Metro.Controls), which no registry serves: a plain WPF Window
// under the MahApps name and XAML namespace, with only the members the project calls.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
