// Stands for the Windows Runtime's Windows.System.User (a signed-in user; only its local id is read).
namespace Windows.System
{
    public sealed partial class User
    {
        public string NonRoamableId { get; internal set; }
    }
}
