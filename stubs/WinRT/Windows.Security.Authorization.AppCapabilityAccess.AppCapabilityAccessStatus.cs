// Stands for the Windows Runtime's Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.
namespace Windows.Security.Authorization.AppCapabilityAccess
{
    public enum AppCapabilityAccessStatus { DeniedBySystem = 0, NotDeclaredByApp = 1, DeniedByUser = 2, UserPromptRequired = 3, Allowed = 4 }
}
