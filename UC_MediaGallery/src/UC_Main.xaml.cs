using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UC_MediaGallery
{
    /// <summary>
    /// Lists the captures; Delete sends the selected ones to API_MediaGallery, which deletes them.
    /// </summary>
    public partial class UC_Main : UserControl
    {
        public UC_Main()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFiles();
        }

        private void LoadFiles()
        {
            tb_Folder.Text = MediaFiles.CapturesFolder;
            lb_Media.Items.Clear();
            foreach (string file in MediaFiles.GetMediaFiles(MediaFiles.CapturesFolder))
                lb_Media.Items.Add(new ListBoxItem { Content = Path.GetFileName(file), Tag = file });
        }

        private void btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            LoadFiles();
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            string[] selected = lb_Media.SelectedItems.Cast<ListBoxItem>().Select(item => (string)item.Tag).ToArray();
            if (selected.Length > 0 && DataCenter.componentLoader.DeleteFiles(selected))
                LoadFiles();
        }
    }
}
