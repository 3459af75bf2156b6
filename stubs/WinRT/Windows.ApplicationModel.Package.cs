// Stands for the Windows Runtime's Windows.ApplicationModel.Package (an installed app package).
namespace Windows.ApplicationModel
{
    public partial class Package
    {
        public PackageId Id { get; set; }
    }
}
