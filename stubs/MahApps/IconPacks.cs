// Stand-in for MahApps.Metro.IconPacks, which no registry serves. The project only imports its namespace; this icon
// control (a plain WPF Control) keeps that namespace.
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public class PackIconMaterial : Control
    {
    }
}
