using Newtonsoft.Json;

namespace SharedData
{
    // What the Live Update screen (031_UCLiveUpdate) keeps on an update item besides the fields the
    // server and the service fill: the mark of a checked item and the description's tooltip box.
    public partial class Driver
    {
        /// <summary>"InWaitingList" while the item is checked for installing, else null.</summary>
        public string InstallStatus { get; set; }

        private System.Windows.Controls.RichTextBox _description_RichTextBox;

        /// <summary>The description (plain lines, see ConvertHtmlToRtb) in a read-only text box for the tooltip.</summary>
        [JsonIgnore]
        public System.Windows.Controls.RichTextBox Description_RichTextBox
        {
            get
            {
                if (_description_RichTextBox == null)
                {
                    _description_RichTextBox = new System.Windows.Controls.RichTextBox { IsReadOnly = true, BorderThickness = new System.Windows.Thickness(0) };
                    _description_RichTextBox.Document.Blocks.Clear();
                    _description_RichTextBox.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(Description ?? "")));
                }
                return _description_RichTextBox;
            }
        }
    }
}
