namespace TELBELIO.CalleRen.Core.Models.ProfileRecordModels
{
    /// <summary>
    /// Key of WriteProfileRecord's cache: one device and one profile number.
    /// </summary>
    public class BytesRecord
    {
        public BytesRecord(string deviceId, int profileNum)
        {
            DeviceId = deviceId;
            ProfileNum = profileNum;
        }

        public string DeviceId { get; }
        public int ProfileNum { get; }

        public string UniqueID => DeviceId + "#" + ProfileNum;
    }
}
