/*
 * Shows a modal window whose only job is to open a system file dialog as soon as it loads. It
 * stores the chosen path and the dialog result in public fields and then closes itself, so the
 * caller reads filename and bResult after the window has shut. bDialogOpenning is true only while
 * the file dialog is showing.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace UC_GameLibrary
{
    /// <summary>
    /// WndOpenDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WndOpenDialog : Window
    {
        public string filename = "";
       
        public bool? bResult;
        public bool bDialogOpenning = false;
        private int type; //1: 可执行文件或快捷方式, 2: 背景图片文件
        public WndOpenDialog(int filetype)
        {
            this.InitializeComponent();

            type = filetype;

            this.Loaded += new RoutedEventHandler(WndOpenDialog_Loaded);
        }

        private void WndOpenDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Opening the file dialog in Loaded, not in the constructor, means it appears only
            // after this window is shown.
            bDialogOpenning = true;
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            if (type == 1)
            {
                dlg.FileName = "";
                dlg.Filter = "Files (*.exe;*.lnk)|*.exe;*.lnk";
            }
            else if(type == 2)
            {
                dlg.FileName = "";
                dlg.DefaultExt = ".png|.jpg";
                dlg.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg";
            }

            // Display OpenFileDialog by calling ShowDialog method
            dlg.FilterIndex = 1;
            dlg.Multiselect = false;
            bResult = dlg.ShowDialog();

            // Get the selected file name
            if (bResult == true)
            {
                try
                {
                    // 确保文件名正确编码
                    byte[] bytes = Encoding.UTF8.GetBytes(dlg.FileName);
                    string normalizedPath = Encoding.UTF8.GetString(bytes);
                    filename = normalizedPath;
                }
                catch (Exception)
                {
                    filename = dlg.FileName;
                }
            }
            bDialogOpenning = false;
            // Closing here ends ShowDialog for the caller. If the user cancels, filename stays at
            // its initial empty string.
            this.Close();//最后把自己关掉
        }
        
    }
    
}
