// Stands for the Windows Runtime's Windows.ApplicationModel.Package: the members the game library lists.
using System;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public partial class Package
    {
        public string DisplayName { get; set; }
        public string PublisherDisplayName { get; set; }
        public DateTimeOffset InstalledDate { get; set; }
        public Uri Logo { get; set; }
        public StorageFolder InstalledLocation { get; set; }
    }
}
