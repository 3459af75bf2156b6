namespace NormeLor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Lookless button whose look comes from a theme style keyed to this type; the brush, red-dot
    /// and text properties only take effect where that template binds them.
    /// </summary>
    public class MainMenuButton : Button
    {
        static MainMenuButton()
        {
            // Without this override the control would pick up the plain Button style and ignore
            // the custom properties below.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MainMenuButton), new FrameworkPropertyMetadata(typeof(MainMenuButton)));
        }

        /// <summary>
        /// Provide a Brush for the element background. (R/W DependencyProperty)
        /// </summary>
        public Brush ImageBrushNormal
        {
            get
            {
                return (Brush)GetValue(ImageBrushNormalProperty);
            }

            set
            {
                SetValue(ImageBrushNormalProperty, value);
            }
        }

        /// <summary>
        /// When the mouse is over the button, the button will use this Brush for its background.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the background of the button when the mouse is over it.</returns>
        public Brush ImageBrushFocus
        {
            get
            {
                return (Brush)GetValue(ImageBrushFocusProperty);
            }

            set
            {
                SetValue(ImageBrushFocusProperty, value);
            }
        }

        /// <summary>
        /// When the button run into disabled state, the button will use this Brush for its background.
        /// https://msdn.microsoft.com/en-us/library/system.windows.controls.imagebrush
        /// </summary>
        /// <returns>The brush used to draw the background of the button when it run into disabled.</returns>
        public Brush ImageBrushDisabled
        {
            get
            {
                return (Brush)GetValue(ImageBrushDisabledProperty);
            }

            set
            {
                SetValue(ImageBrushDisabledProperty, value);
            }
        }

        /// <summary>
        /// Provide a value decided whether show a red dot or not (R/W DependencyProperty)
        /// </summary>
        public bool ShowRedDot
        {
            get
            {
                return (bool)GetValue(ShowRedDotProperty);
            }

            set
            {
                SetValue(ShowRedDotProperty, value);
            }
        }

        /// <summary>
        /// Provide a value decided the width of button text. (R/W DependencyProperty)
        /// </summary>
        public double TextWidth
        {
            get
            {
                return (double)GetValue(TextWidthProperty);
            }

            set
            {
                SetValue(TextWidthProperty, value);
            }
        }

        /// <summary>
        /// Provide a value decided the font size of button text when the button is pressed. (R/W DependencyProperty)
        /// </summary>
        public double SelectedFontSize
        {
            get
            {
                return (double)GetValue(SelectedFontSizeProperty);
            }

            set
            {
                SetValue(SelectedFontSizeProperty, value);
            }
        }

        /// <summary>
        /// Brush properties default to null, so a template that binds one that was never set draws
        /// nothing for that state.
        /// </summary>
        public static readonly DependencyProperty ImageBrushNormalProperty = DependencyProperty.Register(
               "ImageBrushNormal",
               typeof(Brush),
               typeof(MainMenuButton),
               new PropertyMetadata(null));

        public static readonly DependencyProperty ImageBrushFocusProperty = DependencyProperty.Register(
               "ImageBrushFocus",
               typeof(Brush),
               typeof(MainMenuButton),
               new PropertyMetadata(null));

        public static readonly DependencyProperty ImageBrushDisabledProperty = DependencyProperty.Register(
               "ImageBrushDisabled",
               typeof(Brush),
               typeof(MainMenuButton),
               new PropertyMetadata(null));

        /// <summary>
        /// Registered with no metadata, so it defaults to false and the red dot stays hidden until
        /// set.
        /// </summary>
        public static readonly DependencyProperty ShowRedDotProperty = DependencyProperty.Register(
               "ShowRedDot",
               typeof(bool),
               typeof(MainMenuButton));

        /// <summary>
        /// No default is given, so this starts at 0.0; a template that sizes text from it needs a
        /// value set explicitly.
        /// </summary>
        public static readonly DependencyProperty TextWidthProperty = DependencyProperty.Register(
               "TextWidth",
               typeof(double),
               typeof(MainMenuButton));

        /// <summary>
        /// Also defaults to 0.0 when unset, which is not a usable font size for the pressed state.
        /// </summary>
        public static readonly DependencyProperty SelectedFontSizeProperty = DependencyProperty.Register(
               "SelectedFontSize",
               typeof(double),
               typeof(MainMenuButton));
    }
}
