/*
 * Keeps the latest profile bytes per device and profile number in a ConcurrentDictionary shared
 * through the static Instance, keyed by BytesRecord.UniqueID. A later Update for the same key
 * replaces the earlier array.
 */
using TELBELIO.CalleRen.Core.Models.ProfileRecordModels;
using System.Collections.Concurrent;

namespace TELBELIO.CalleRen.Core.Services
{
    public class WriteProfileRecord
    {
        public static WriteProfileRecord Instance = new WriteProfileRecord();
        public ConcurrentDictionary<string, byte[]> DeviceBytesRecord { get; set; } = new ConcurrentDictionary<string, byte[]>();

        public void Update(string deviceId, int profileNum, byte[] bytes)
        {
            // Stores a clone, so later edits to the caller's array leave the record unchanged.
            this.Update(new BytesRecord(deviceId, profileNum), bytes.Clone() as byte[]);
        }

        public void Update(BytesRecord bytesRecord, byte[] bytes)
        {
            DeviceBytesRecord.AddOrUpdate(bytesRecord.UniqueID, bytes, (id, existingBytes) => bytes);
        }

        public byte[] Get(string deviceId, int profileNum)
        {
           return this.Get(new BytesRecord(deviceId, profileNum));
        }
        public byte[] Get(BytesRecord bytesRecord)
        {
            byte[] bytes;
            if (DeviceBytesRecord.TryGetValue(bytesRecord.UniqueID, out bytes))
            {
                return bytes;
            }
            // Unknown keys yield a new empty array. Found keys return the stored array itself, not
            // a copy.
            return new byte[0];
        }
    }
}
