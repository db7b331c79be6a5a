// Заменитель программы обновления, которой нет среди этих исходников: MainWindow.update()
// встраивает его, запускает с папкой установки и закрывается. Он ждёт, пока MyCell закроется,
// и снова запускает MyCell.exe из этой папки. Новую версию он не загружает.
using System.Diagnostics;
using System.IO;

namespace Updater
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            foreach (Process process in Process.GetProcessesByName("MyCell"))
            {
                process.WaitForExit();
            }
            // MyCell читает Log.txt и обновляется из рабочей папки, поэтому она же папка установки.
            Process.Start(new ProcessStartInfo(Path.Combine(folder, "MyCell.exe")) { WorkingDirectory = folder, UseShellExecute = false });
        }
    }
}
