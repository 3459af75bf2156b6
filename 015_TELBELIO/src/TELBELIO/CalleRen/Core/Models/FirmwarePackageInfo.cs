namespace TELBELIO.CalleRen.Core.Models
{
    /// <summary>
    /// What AppServices.GetUpdatePackageHandle returns for a firmware version: the update package
    /// found for it. No member of it is read in this code.
    /// </summary>
    public class FirmwarePackageInfo
    {
    }
}
