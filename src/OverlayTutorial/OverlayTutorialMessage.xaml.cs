/*
 * Window that shows the tutorial text beside its host window and forwards its next and previous
 * button clicks through the nextStep and prevStep delegates. SetAttachedWindow makes the host its
 * owner and keeps this window docked to the host's right edge as the host moves.
 */
using System.Windows;
using System.Windows.Media;

namespace OverlayTutorial
{
    public partial class OverlayTutorialMessage : Window
    {
        public OverlayTutorialMessage()
        {
            InitializeComponent();

            // Alpha 0 makes the window background fully transparent.
            Background = new SolidColorBrush(Color.FromArgb(0, 35, 35, 35));
        }

        public delegate void nextStepDelegate();
        public nextStepDelegate nextStep;
        public nextStepDelegate prevStep;

        private Window attachedWindow;



        public void SetAttachedWindow(Window window)
        {
            // Unhooks the previous host so its moves no longer reposition this window.
            if (attachedWindow != null)
            {
                attachedWindow.LocationChanged -= AttachWindowLocationChanged;
                attachedWindow.Activated -= AttachWindowLocationActivated;
                attachedWindow = null;
            }

            attachedWindow = window;

            // As an owned window it stays above the host and is minimized with it.
            Owner = attachedWindow;

            attachedWindow.Activated += AttachWindowLocationActivated;
            attachedWindow.LocationChanged += AttachWindowLocationChanged;

            Top = attachedWindow.Top;

            // Example: a host at Left 200 and 800 wide puts this window at Left 1000.
            Left = attachedWindow.Left + attachedWindow.Width;
        }

        private void AttachWindowLocationChanged(object sender, System.EventArgs e)
        {
            Top = attachedWindow.Top;
            Left = attachedWindow.Left + attachedWindow.Width;
        }

        private void AttachWindowLocationActivated(object sender, System.EventArgs e)
        {

        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no handler is subscribed.
            nextStep?.Invoke();
        }

        private void button_prev_Click(object sender, RoutedEventArgs e)
        {
            prevStep?.Invoke();
        }
    }
}
