/*
 * Picks the first window at launch: a first command-line argument of start_unit_test opens
 * UnitTest, and anything else, or no argument, opens MainWindow. Both are loaded from the MyCell
 * assembly's resources.
 */
using System;
using System.Windows;

namespace Ixnetix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Проверка наличия аргументов
            if (e.Args.Length > 0 && e.Args[0] == "start_unit_test")
            {
                StartupUri = new Uri("/MyCell;component/UnitTest.xaml", UriKind.Relative);
                return;
            }
            StartupUri = new Uri("/MyCell;component/MainWindow.xaml", UriKind.Relative);
        }
    }
}
