using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UC_Dynamic
{
    /// <summary>
    /// The confirmation dialog of the AI Engine and User Scenario screens: it shows a message (or
    /// the name of the entry being edited) with OK and Cancel; IsUser_OK tells which one closed it.
    /// Enter is OK, Escape is Cancel, as on the gamepad.
    /// </summary>
    public partial class MessWin : Window
    {
        public bool IsUser_OK { get; private set; }

        /// <summary>The bar that holds the buttons; callers size it like their own bar.</summary>
        public Grid uxDownControlGrid;

        TextBlock uxMessageTB;
        Button uxOkBtn;
        Button uxCancelBtn;

        public MessWin()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            uxMessageTB = new TextBlock { Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap, MaxWidth = 800 };
            uxOkBtn = new Button { Content = "OK", Margin = new Thickness(10), MinWidth = 120, IsDefault = true };
            uxCancelBtn = new Button { Content = "Cancel", Margin = new Thickness(10), MinWidth = 120, IsCancel = true };
            uxOkBtn.Click += (s, e) => { IsUser_OK = true; Close(); };
            uxCancelBtn.Click += (s, e) => { IsUser_OK = false; Close(); };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(uxCancelBtn);
            buttons.Children.Add(uxOkBtn);
            uxDownControlGrid = new Grid();
            uxDownControlGrid.Children.Add(buttons);

            StackPanel root = new StackPanel();
            root.Children.Add(uxMessageTB);
            root.Children.Add(uxDownControlGrid);
            Content = root;

            PreviewKeyDown += MessWin_PreviewKeyDown;
        }

        void MessWin_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                IsUser_OK = false;
                Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// isEdit: the dialog is about the existing entry <paramref name="name"/>; otherwise it
        /// shows <paramref name="message"/>.
        /// </summary>
        public void setMode(bool isEdit, string name, string message)
        {
            uxMessageTB.Text = isEdit ? name : message;
        }

        /// <summary>Puts the keyboard focus on OK once the dialog is shown.</summary>
        public void setFocus()
        {
            Loaded += (s, e) => uxOkBtn.Focus();
        }

        public void ChangeUI_Layout(int LayoutIndex)
        {
            C_Localization.ChangeUI_Color(LayoutIndex, this);
        }
    }
}
