/*
 * Models a trigger section as a key block with the dead-zone fields, followed by a linear block.
 * Parse splits the bytes into those two parts, and Serialize concatenates them in the same order.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Profiles;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    /// <summary>
    /// 15 bytes: a 10-byte key block with the dead-zone module enabled, then a 5-byte linear block.
    /// </summary>
    public class TriggerKeyProfile : ReversibleBaseModel
    {
        public const int PACKET_LENGTH = 15;
        public TriggerKeyProfile(string keyName, IEnumerable<byte> rawData) : base(rawData)
        {
            KeyName = keyName;
        }

        public string KeyName { get; set; }
        public KeyProfile BasicKeyProfile { get; set; }
        public LinearModule LinearModule { get; set; }

        public override void Parse()
        {
            // EnableDeadModule is set by the initializer before Parse is called explicitly, so the
            // key block is read with its dead-zone fields.
            BasicKeyProfile = new KeyProfile(KeyName, TakeBytes(KeyProfile.PACKET_LENGTH_WITH_DEAD_MODULE), false) { EnableDeadModule = true };
            BasicKeyProfile.Parse();
            // The linear block starts right after the key block's bytes.
            LinearModule = new LinearModule(TakeBytes(LinearModule.PACKET_LENGTH));
        }

        public override IEnumerable<byte> Serialize()
        {
            var bytes = new List<byte>();
            bytes.AddRange(BasicKeyProfile.Serialize());
            // The key block is written first, matching the order Parse reads it.
            bytes.AddRange(LinearModule.Serialize());
            return bytes;
        }
    }
}
