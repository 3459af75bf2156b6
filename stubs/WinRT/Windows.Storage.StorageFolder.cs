// Stands for the Windows Runtime's Windows.Storage.StorageFolder: a folder by its path.
namespace Windows.Storage
{
    public partial class StorageFolder
    {
        public string Path { get; set; }
    }
}
