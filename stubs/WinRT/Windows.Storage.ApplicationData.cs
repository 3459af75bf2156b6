// Stands for the Windows Runtime's Windows.Storage.ApplicationData (the suite's files import Windows.Storage).
namespace Windows.Storage
{
    public sealed partial class ApplicationData
    {
    }
}
