/*
 * A settings window docked beside a MainWindow. It sits at the owner's right edge, halfway down,
 * and follows the owner's moves until it closes. Window_Loaded copies the owner's two flags and
 * the stored WBMinimalValue into the controls. Each later change writes back to the owner's field
 * and persists through saveSettings. The handlers test the window's IsLoaded property, not the
 * isLoaded field, so events raised while XAML initializes the controls are ignored.
 */
using System;
using System.Net.Http;
using System.Security.Policy;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixnetix
{
    public partial class WindowSettings : Window
    {
        MainWindow point;
        bool isLoaded;
        public WindowSettings(MainWindow point)
        {
            InitializeComponent();
            this.point = point;
            // With the owner at Top 100 and Height 400, this window's top edge lands at 300.
            this.Left = point.Left+point.Width;
            this.Top = point.Top + point.Height/2 ;
            point.LocationChanged += Point_LocationChanged;
            // Unsubscribing on close keeps the owner from moving a closed window and from holding
            // a reference to it.
            Closed += (sender, e) => point.LocationChanged -= Point_LocationChanged;
        }

        private void Point_LocationChanged(object sender, EventArgs e)
        {
            this.Left = point.Left + point.Width;
            this.Top = point.Top + point.Height / 2;
        }

        #region OZON

        private void checkbox_OZONPrintDefice_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            // Checked and Unchecked share this body; both read the box's current state, so either
            // one stores the right value.
            point.isCheckPrintOzonAfterDefice = (sender as CheckBox).IsChecked.Value;
            point.saveSettings("isCheckPrintOzonAfterDefice", point.isCheckPrintOzonAfterDefice.ToString());
        }

        private void checkbox_OZONPrintDefice_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            point.isCheckPrintOzonAfterDefice = (sender as CheckBox).IsChecked.Value;
            point.saveSettings("isCheckPrintOzonAfterDefice", point.isCheckPrintOzonAfterDefice.ToString());
        }

        #endregion

        #region WB

        private void textBox_WBMinimalValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsLoaded) return;
            // The ranges below are Key enum values compared as integers; keys outside them are
            // swallowed, and so are top-row digits with Shift.
            int key = (int)e.Key;
            if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) ||
                 e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+V is always handled, so the default paste never runs. Text that int.Parse
                // accepts replaces the box content in canonical form, so " -007 " becomes -7.
                // Anything else leaves the box unchanged.
                if (e.Key == Key.V && Clipboard.ContainsText())
                {
                    string clipboardData = Clipboard.GetText();
                    try
                    {
                        int num = int.Parse(clipboardData);
                        (sender as TextBox).Text = num.ToString();
                    }
                    catch { }
                    e.Handled = true;
                    return;
                }
            }
            // Allowed keys are numpad digits, top-row digits without Shift, Delete, Backspace and
            // the four arrows, which lie next to each other in the Key enum. Every other key is
            // swallowed except Ctrl+C, including Tab and Ctrl+A.
            if (!((key >= (int)Key.NumPad0 && key <= (int)Key.NumPad9) || (key >= (int)Key.D0 && key <= (int)Key.D9 && !e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)) || (key == (int)Key.Delete) || (key == (int)Key.Back) || (key >= (int)Key.Left && key <= (int)Key.Down)))
            {
                if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) ||
                 e.KeyboardDevice.IsKeyDown(Key.RightCtrl)) && e.Key == Key.C) return;
                e.Handled = true;
            }
        }

        private void textBox_WBMinimalValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsLoaded) return;
            // An emptied box is not saved, so the last non-empty value stays stored.
            if (textBox_WBMinimalValue.Text != "")
            {
                point.saveSettings("WBMinimalValue", textBox_WBMinimalValue.Text);
            }
        }

        private void checkbox_WBMinimalValue_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            point.isCheckPrintWBMinimalValue = (sender as CheckBox).IsChecked.Value;
            point.saveSettings("isCheckPrintWBMinimalValue", point.isCheckPrintWBMinimalValue.ToString());
        }

        private void checkbox_WBMinimalValue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            point.isCheckPrintWBMinimalValue = (sender as CheckBox).IsChecked.Value;
            point.saveSettings("isCheckPrintWBMinimalValue", point.isCheckPrintWBMinimalValue.ToString());
        }

        #endregion

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // Clears the owner's reference before closing. The Closed handler then detaches the
            // move listener.
            point.windowSettings = null;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            checkbox_OZONPrintDefice.IsChecked = point.isCheckPrintOzonAfterDefice;
            checkbox_WBMinimalValue.IsChecked = point.isCheckPrintWBMinimalValue;
            textBox_WBMinimalValue.Text = point.dataSafe["WBMinimalValue"];
            isLoaded = true;
        }
    }
}
