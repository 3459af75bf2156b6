// Stands for the Windows Runtime's Windows.ApplicationModel.Calls.Background.PhoneCallBlockedTriggerDetails (the suite's files import Windows.ApplicationModel.Calls.Background; none of its members is called).
namespace Windows.ApplicationModel.Calls.Background
{
    public sealed partial class PhoneCallBlockedTriggerDetails
    {
    }
}
