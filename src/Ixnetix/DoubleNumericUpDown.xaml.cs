/*
 * A spin control for a double. IncreaseValue and DecreaseValue move Value by Step and keep it
 * between 0.6 and 10. Every assignment to Value rewrites numericTextBox and raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixnetix
{
    public partial class DoubleNumericUpDown : UserControl
    {
        private double _value = 1;
        private double _step = 0.2;
        private const double MinValue = 0.6;
        private const double MaxValue = 10;
        public event EventHandler ValueChanged;
        public double Value
        {
            get { return _value; }
            // This setter does no range check, so code that sets Value directly can go outside 0.6
            // to 10.
            set { _value = value; numericTextBox.Text = Value.ToString(); OnValueChanged(); }
        }
        public double Step
        {
            get { return _step; }
            set { _step = value; }
        }
        public DoubleNumericUpDown()
        {
            InitializeComponent();
            this.DataContext = this;
            // This must come after InitializeComponent, because the setter writes to
            // numericTextBox. It raises ValueChanged while no handler can be attached yet.
            Value = 1;
        }
        protected virtual void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        private void IncreaseValue(object sender, RoutedEventArgs e)
        {
            // Steps up only when the result stays at or below MaxValue: with Step 0.2, 9.8 goes
            // to 10 but 9.9 stays. The sum is rounded so binary drift does not pile up.
            if (Value <= MaxValue - Step)
            {
                Value = Math.Round(Value + Step, 10);
                numericTextBox.Text = Value.ToString();
            }
        }
        private void DecreaseValue(object sender, RoutedEventArgs e)
        {
            // Steps down only when the result stays at or above MinValue: with Step 0.2, 1 goes to
            // 0.8 but 0.7 stays.
            if (Value >= MinValue + Step)
            {
                Value = Math.Round(Value - Step, 10);
            }
            numericTextBox.Text = Value.ToString();
        }
    }
}
