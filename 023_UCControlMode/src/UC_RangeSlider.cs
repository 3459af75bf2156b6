/*
 * A two-thumb range control built from two overlaid sliders, LowerSlider and UpperSlider. Minimum,
 * LowerValue, UpperValue and Maximum are exposed as dependency properties (defaults 0, 0, 0 and 1)
 * for binding. The constructor places the thumbs at 0 and 100. Focus and mouse handlers mark the
 * focused or hovered slider by shifting its left margin by -5. A focused slider keeps that shift
 * through mouse enter and leave, and only losing focus resets it. System.Windows.Forms is imported
 * as well, so UserControl and MouseEventArgs are written fully qualified to avoid name clashes.
 */
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_RangeSlider.xaml
    /// </summary>
    public partial class UC_RangeSlider : System.Windows.Controls.UserControl
    {
        // Defines the Minimum dependency property.
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(UC_RangeSlider), new UIPropertyMetadata(0.0));

        // Defines the LowerValue dependency property.
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(UC_RangeSlider), new UIPropertyMetadata(0.0));

        // Defines the UpperValue dependency property.
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(UC_RangeSlider), new UIPropertyMetadata(0.0));

        // Defines the Maximum dependency property.
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(UC_RangeSlider), new UIPropertyMetadata(1.0));

        /// <summary>
        /// Initializes a new instance of the <see cref="UC_RangeSlider"/> class.
        /// </summary>
        public UC_RangeSlider()
        {
            InitializeComponent();

            // Sets the inner sliders directly. LowerValue and UpperValue are not touched and keep
            // their registered default of 0.
            LowerSlider.Value = 0.0;
            UpperSlider.Value = 100.0;
        }

        /// <summary>Gets or sets the Minimum property.</summary>
        public double Minimum
        {
            // The cast is valid because the property is registered as double with a double
            // default.
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>Gets or sets the LowerValue property.</summary>
        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        /// <summary>Gets or sets the UpperValue property.</summary>
        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        /// <summary>Gets or sets the Maximum property.</summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Shifts only the focused slider, so at most one slider is offset by focus.
        /// </summary>
        private void LowerSlider_GotFocus(object sender, RoutedEventArgs e)
        {
            LowerSlider.Margin = new Thickness(-5, 0, 0, 0);
            UpperSlider.Margin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Both margins reset, so a slider still under the mouse loses its hover shift until the
        /// mouse re-enters.
        /// </summary>
        private void LowerSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            LowerSlider.Margin = new Thickness(0, 0, 0, 0);
            UpperSlider.Margin = new Thickness(0, 0, 0, 0);
        }

        private void UpperSlider_GotFocus(object sender, RoutedEventArgs e)
        {
            LowerSlider.Margin = new Thickness(0, 0, 0, 0);
            UpperSlider.Margin = new Thickness(-5, 0, 0, 0);
        }

        private void UpperSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            LowerSlider.Margin = new Thickness(0, 0, 0, 0);
            UpperSlider.Margin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// A focused slider already carries the -5 shift, so hover marks the event handled and
        /// changes nothing. Otherwise this slider shifts, and the other keeps its shift only if it
        /// is focused.
        /// </summary>
        private void LowerSlider_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (LowerSlider.IsFocused)
            {
                e.Handled = true;
            }
            else
            {
                LowerSlider.Margin = new Thickness(-5, 0, 0, 0);
                if (UpperSlider.IsFocused)
                {
                    UpperSlider.Margin = new Thickness(-5, 0, 0, 0);
                }
                else
                {
                    UpperSlider.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Removes the hover shift unless this slider is focused. The other slider's margin is
        /// recomputed from its focus state.
        /// </summary>
        private void LowerSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (LowerSlider.IsFocused)
            {
                e.Handled = true;
            }
            else
            {
                LowerSlider.Margin = new Thickness(0, 0, 0, 0);
                if (UpperSlider.IsFocused)
                {
                    UpperSlider.Margin = new Thickness(-5, 0, 0, 0);
                }
                else
                {
                    UpperSlider.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Mirror of LowerSlider_MouseEnter with the roles of the two sliders swapped.
        /// </summary>
        private void UpperSlider_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (UpperSlider.IsFocused)
            {
                e.Handled = true;
            }
            else
            {
                UpperSlider.Margin = new Thickness(-5, 0, 0, 0);
                if (LowerSlider.IsFocused)
                {
                    LowerSlider.Margin = new Thickness(-5, 0, 0, 0);
                }
                else
                {
                    LowerSlider.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Mirror of LowerSlider_MouseLeave. For example, with LowerSlider focused, leaving
        /// UpperSlider gives margins of -5 for Lower and 0 for Upper.
        /// </summary>
        private void UpperSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (UpperSlider.IsFocused)
            {
                e.Handled = true;
            }
            else
            {
                UpperSlider.Margin = new Thickness(0, 0, 0, 0);
                if (LowerSlider.IsFocused)
                {
                    LowerSlider.Margin = new Thickness(-5, 0, 0, 0);
                }
                else
                {
                    LowerSlider.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }
    }
}
