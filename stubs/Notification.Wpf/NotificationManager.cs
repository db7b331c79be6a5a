// Замена библиотеки Notification.Wpf, которой нет в реестре пакетов: только то, что вызывает
// MainWindow. Уведомление показывается в маленьком окне без рамки поверх всех окон у правого
// нижнего угла рабочей области и закрывается через expirationTime (без него - через 5 секунд)
// или по щелчку.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notification.Wpf
{
    public enum NotificationType
    {
        Information
    }

    public class NotificationContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
    }

    public class NotificationManager
    {
        private static readonly TimeSpan defaultExpirationTime = TimeSpan.FromSeconds(5);

        public void Show(NotificationContent content, TimeSpan? expirationTime = null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                StackPanel panel = new StackPanel { Margin = new Thickness(12) };
                panel.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
                panel.Children.Add(new TextBlock { Text = content.Message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });

                Window window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Width = 320,
                    SizeToContent = SizeToContent.Height,
                    Background = new SolidColorBrush(Color.FromRgb(0x23, 0x23, 0x23)),
                    Content = panel
                };
                // Размер окна известен только после разметки, поэтому место выбирается в Loaded.
                window.Loaded += (sender, e) =>
                {
                    Rect workArea = SystemParameters.WorkArea;
                    window.Left = workArea.Right - window.ActualWidth - 10;
                    window.Top = workArea.Bottom - window.ActualHeight - 10;
                };
                window.MouseLeftButtonUp += (sender, e) => window.Close();

                DispatcherTimer timer = new DispatcherTimer { Interval = expirationTime ?? defaultExpirationTime };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    window.Close();
                };
                window.Show();
                timer.Start();
            });
        }
    }
}
