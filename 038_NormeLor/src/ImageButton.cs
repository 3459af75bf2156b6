namespace NormeLor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Lookless button that exposes one brush per visual state; a theme style keyed to this type
    /// decides which brush shows when.
    /// </summary>
    public class ImageButton : Button
    {
        static ImageButton()
        {
            // Points the default style key at this type so the theme template for ImageButton is
            // used instead of the plain Button one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        /// <summary>
        /// Provide a Brush for the element background. (R/W DependencyProperty)
        /// </summary>
        public Brush BrushNormal
        {
            get
            {
                return (Brush)GetValue(BrushNormalProperty);
            }

            set
            {
                SetValue(BrushNormalProperty, value);
            }
        }

        /// <summary>
        /// When the mouse is over the button, the button will use this Brush for its background.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the background of the button when the mouse is over it.</returns>
        public Brush BrushOver
        {
            get
            {
                return (Brush)GetValue(BrushOverProperty);
            }

            set
            {
                SetValue(BrushOverProperty, value);
            }
        }

        /// <summary>
        /// When the button is focus state, the button will use this Brush for its background.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the background of the button when it is focused.</returns>
        public Brush BrushFocus
        {
            get
            {
                return (Brush)GetValue(BrushFocusProperty);
            }

            set
            {
                SetValue(BrushFocusProperty, value);
            }
        }

        /// <summary>
        /// When the mouse is over the button and the buttondwn, the button will use this Brush for its background.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the background of the button when the mouse down on it.</returns>
        public Brush BrushPress
        {
            get
            {
                return (Brush)GetValue(BrushPressProperty);
            }

            set
            {
                SetValue(BrushPressProperty, value);
            }
        }

        /// <summary>
        /// When the button is toggled, the button will use this Brush for its foreground.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the foreground of the button when it toggled.</returns>
        public Brush BrushChecked
        {
            get
            {
                return (Brush)GetValue(BrushCheckedProperty);
            }

            set
            {
                SetValue(BrushCheckedProperty, value);
            }
        }

        /// <summary>
        /// When the button is disabled, the button will use this Brush for its background.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the background of the button when it is disabled.</returns>
        public Brush BrushDisabled
        {
            get
            {
                return (Brush)GetValue(BrushDisabledProperty);
            }

            set
            {
                SetValue(BrushDisabledProperty, value);
            }
        }

        /// <summary>
        /// Every state brush defaults to null; any state whose brush is not set draws no image.
        /// </summary>
        public static readonly DependencyProperty BrushNormalProperty = DependencyProperty.Register(
               "BrushNormal",
               typeof(Brush),
               typeof(ImageButton),
               new PropertyMetadata(null));

        public static readonly DependencyProperty BrushOverProperty = DependencyProperty.Register(
               "BrushOver",
               typeof(Brush),
               typeof(ImageButton),
               new PropertyMetadata(null));

        public static readonly DependencyProperty BrushFocusProperty = DependencyProperty.Register(
               "BrushFocus",
               typeof(Brush),
               typeof(ImageButton),
               new PropertyMetadata(null));

        public static readonly DependencyProperty BrushPressProperty = DependencyProperty.Register(
               "BrushPress",
               typeof(Brush),
               typeof(ImageButton),
               new PropertyMetadata(null));

        /// <summary>
        /// Checked, unlike the others, is documented as the foreground brush; the template decides
        /// where it really goes.
        /// </summary>
        public static readonly DependencyProperty BrushCheckedProperty = DependencyProperty.Register(
               "BrushChecked",
               typeof(Brush),
               typeof(ImageButton),
               new PropertyMetadata(null));

        public static readonly DependencyProperty BrushDisabledProperty = DependencyProperty.Register(
               "BrushDisabled",
               typeof(Brush),
               typeof(ImageButton),
               new PropertyMetadata(null));
    }
}
