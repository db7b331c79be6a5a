/*
 * A log window placed at the top-right corner of the primary screen. log appends each text as a
 * new line to textLog.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixnetix
{
    public partial class WindowLog : Window
    {
        public WindowLog()
        {
            InitializeComponent();

            var screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;

            var windowWidth = this.Width;

            this.Left = screenWidth - windowWidth;
            this.Top = 0;
        }
        public void log(string text)
        {
            textLog.Text += text + "\n";
        }
    }
}
