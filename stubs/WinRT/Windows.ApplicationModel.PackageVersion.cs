// Stands for the Windows Runtime's Windows.ApplicationModel.PackageVersion (four-part version).
namespace Windows.ApplicationModel
{
    public partial struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
