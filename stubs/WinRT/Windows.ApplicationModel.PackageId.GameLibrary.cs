// Stands for the Windows Runtime's Windows.ApplicationModel.PackageId: the family name.
namespace Windows.ApplicationModel
{
    public partial class PackageId
    {
        public string FamilyName { get; set; }
    }
}
