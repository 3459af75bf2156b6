// Stands for the Windows Runtime's Windows.Security.Credentials.PasswordCredential.
namespace Windows.Security.Credentials
{
    public sealed partial class PasswordCredential
    {
        public string Password { get; set; }
    }
}
