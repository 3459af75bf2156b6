// Stands for the Windows Runtime's Windows.ApplicationModel.Background.BackgroundTaskBuilder (the suite's files import Windows.ApplicationModel.Background; none of its members is called).
namespace Windows.ApplicationModel.Background
{
    public sealed partial class BackgroundTaskBuilder
    {
    }
}
