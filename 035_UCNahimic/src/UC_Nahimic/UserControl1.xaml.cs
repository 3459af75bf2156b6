/*
 * Navigation page whose two buttons send text commands to the main UI: one returns to the main
 * screen, the other to the previous component.
 */
using SharedData;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace UC_Nahimic
{
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }

        private void Btn_returnToMain_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
        }

        private void Btn_back_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }
    }
}
