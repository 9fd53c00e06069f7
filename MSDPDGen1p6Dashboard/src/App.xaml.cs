using System.Windows;

namespace MSDPDGen1p6Dashboard
{
    /// <summary>
    /// The program's start: StartupUri in App.xaml opens the DashboardWindow (relative to the
    /// application root, where the build places src/DashboardWindow.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
