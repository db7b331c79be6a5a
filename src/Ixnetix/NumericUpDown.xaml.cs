/*
 * Integer spinner control whose Value is a dependency property, 0 by default and two-way bindable
 * by default. The constructor sets DataContext to the control itself and attaches a
 * property-change listener, so ValueChanged fires on any change of Value, whether it comes from
 * the step handlers, from code or from a binding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Ixnetix
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public event EventHandler ValueChanged;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public NumericUpDown()
        {
            InitializeComponent();
            DataContext = this;
            Value = 0;
            // Привязка события ValueChanged для вызова пользовательского события
            DependencyPropertyDescriptor.FromProperty(ValueProperty, typeof(NumericUpDown))
                .AddValueChanged(this, (sender, args) =>
                {
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                });
        }

        /// <summary>
        /// Steps by one within -100..100: from 99 an increase gives 100, and further increases
        /// leave it there. A value set directly through Value is not limited to this range.
        /// </summary>
        private void IncreaseValue(object sender, RoutedEventArgs e)
        {
            if (Value < 100)
                Value++;
        }

        private void DecreaseValue(object sender, RoutedEventArgs e)
        {
            if (Value > -100)
                Value--;
        }
    }
}
