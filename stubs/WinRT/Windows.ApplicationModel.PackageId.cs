// Stands for the Windows Runtime's Windows.ApplicationModel.PackageId (a package's identity).
namespace Windows.ApplicationModel
{
    public partial class PackageId
    {
        public string Name { get; set; }
        public PackageVersion Version { get; set; }
    }
}
