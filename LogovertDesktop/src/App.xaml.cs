using System.Windows;
using Microsoft.Win32;

namespace LogovertDesktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
