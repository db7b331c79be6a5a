/*
 * Dims a window around one target element by sizing four fade grids so that only the element's
 * rectangle stays uncovered. It also shows a separate message window with the step text and
 * optional next and previous buttons. PositionOverlay calls reset first, so each call starts from
 * a restored element and cleared fades. reset writes back the z-index saved in _zindex and
 * re-enables the element held in currentElement. The message window is attached to the host window
 * when the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OverlayTutorial
{
    public partial class OverlayControl : UserControl
    {
        public OverlayControl()
        {
            InitializeComponent();
        }

        public nextStepDelegate nextStep;
        public nextStepDelegate prevStep;


        public delegate void nextStepDelegate();


        public OverlayTutorialMessage overlayMessageWindow = new OverlayTutorialMessage();


        /// <summary>
        /// Z-index the highlighted element had before it was raised; reset writes it back.
        /// </summary>
        private int _zindex;
        /// <summary>
        /// Element currently raised and disabled; null when nothing is highlighted.
        /// </summary>
        private UIElement currentElement;


        /// <summary>
        ///     Сброс отображения обучения. Вызывать при любом переходе между шагами обучения.
        /// </summary>
        public void reset()
        {
            if (currentElement != null)
            {
                // Restores the element's own z-index and re-enables it; IsEnabled is set to true
                // whatever it was before the step.
                Panel.SetZIndex(currentElement, _zindex);
                _zindex = 0;

                currentElement.IsEnabled = true;
                currentElement = null;
            }

            grid_bottomFade.Margin = new Thickness(0, 0, 0, 0);
            grid_rightFade.Margin = new Thickness(0, 0, 0, 0);
            grid_leftFade.Margin = new Thickness(0, 0, 0, 0);
            grid_topFade.Margin = new Thickness(0, 0, 0, 0);

            // NaN is WPF's Auto size, so these grids lose the fixed sizes PositionOverlay gave
            // them.
            grid_topFade.Height = double.NaN;
            grid_leftFade.Width = double.NaN;
            grid_rightFade.Width = double.NaN;

            Visibility = Visibility.Collapsed;

            // Hidden, not Collapsed, so the buttons keep their layout space while a step does not
            // need them.
            overlayMessageWindow.button_next.Visibility = Visibility.Hidden;
            overlayMessageWindow.button_prev.Visibility = Visibility.Hidden;

            overlayMessageWindow.Hide();
        }


        /// <summary>
        ///     Позиционирует оверлей вокруг элемента targetElement, затемняя остальную часть окна
        /// </summary>
        /// <param name="targetElement">Элемент для выделения</param>
        public void PositionOverlay(UIElement targetElement, string text, bool needNextButton = true, bool needPrevButton = true, bool needSkip = false)
        {
            reset();

            overlayMessageWindow.textBox_message.Text = text;

            // A skipped step only updates the text: after the reset above, the overlay stays
            // collapsed and the message window hidden.
            if (needSkip)
            {
                return;
            }

            // With no target, the fades keep the layout reset gave them and only the overlay, the
            // message window and the chosen buttons are shown.
            if (targetElement == null)
            {
                reset();

                Visibility = Visibility.Visible;

                if (needNextButton)
                {
                    overlayMessageWindow.button_next.Visibility = Visibility.Visible;
                }

                if (needPrevButton)
                {
                    overlayMessageWindow.button_prev.Visibility = Visibility.Visible;
                }

                overlayMessageWindow.Show();

                return;
            }

            currentElement = targetElement;

            // The old z-index is saved before the element is raised to 50 so reset can put it
            // back; the element is then disabled so it cannot be clicked during the step.
            _zindex = Panel.GetZIndex(currentElement);
            Panel.SetZIndex(currentElement, 50);

            currentElement.IsEnabled = false;

            Window window = Window.GetWindow(currentElement);
            if (window != null)
            {
                // Top-left corner of the element in the window's coordinates.
                Point relativePosition = currentElement.TransformToAncestor(window).Transform(new Point(0, 0));

                double height = 0;
                double width = 0;

                // Only FrameworkElement has ActualWidth and ActualHeight; other elements leave a
                // zero-size gap at their corner.
                if (currentElement is FrameworkElement frameworkElement)
                {
                    height = frameworkElement.ActualHeight;
                    width = frameworkElement.ActualWidth;
                }

                // Example: an element at (100, 50), 80 wide and 30 high, in a window 800 wide
                // gives a left fade 100 wide and a right fade starting at x 180. The top fade
                // starts at x 100 with right margin 800 - 180 - 2 = 618 and is 50 high. The bottom
                // fade starts at y 80 with the same side margins.
                grid_leftFade.Width = relativePosition.X;
                grid_rightFade.Margin = new Thickness(relativePosition.X + width, 0, 0, 0);
                grid_topFade.Margin = new Thickness(relativePosition.X, 0, window.Width - (relativePosition.X + width) - 2, 0);
                grid_topFade.Height = relativePosition.Y;

                grid_bottomFade.Margin = new Thickness(relativePosition.X, relativePosition.Y + height, window.Width - (relativePosition.X + width) - 2, 0);

                Visibility = Visibility.Visible;

                if (needNextButton)
                {
                    overlayMessageWindow.button_next.Visibility = Visibility.Visible;
                }

                if (needPrevButton)
                {
                    overlayMessageWindow.button_prev.Visibility = Visibility.Visible;
                }

                overlayMessageWindow.Show();
            }
            else
            {
                // On this path the element stays raised and disabled and the overlay stays
                // collapsed until the next reset.
                MessageBox.Show($"Ошибка в OverlayControl - в указанном объекте ({currentElement}) отсутствует Window, невозможно корректно определить размеры.");
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the control is in a window, so GetWindow can find the host to dock the
            // message window to.
            overlayMessageWindow.SetAttachedWindow(Window.GetWindow(this));
        }
    }
}
