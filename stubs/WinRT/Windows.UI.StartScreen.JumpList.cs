// Stands for the Windows Runtime's Windows.UI.StartScreen.JumpList (the suite's files import Windows.UI.StartScreen; none of its members is called).
namespace Windows.UI.StartScreen
{
    public sealed partial class JumpList
    {
    }
}
