/*
 * Models a 2-byte shift block holding an enable flag and a one-byte value.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using System;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    public class ShiftModule : ReversibleBaseModel
    {
        public const int PACKET_LENGTH = 2;
        public ShiftModule(IEnumerable<byte> rawData)
            : base(rawData)
        {

        }
        public bool ShiftEn { get; set; }
        public int ShiftValue { get; set; }

        public override void Parse()
        {
            ShiftEn = TakeABool();
            ShiftValue = TakeAInt();
        }

        public override IEnumerable<byte> Serialize()
        {
            // The flag becomes 1 or 0, and the value keeps only its low 8 bits.
            return new byte[] { Convert.ToByte(ShiftEn), (byte)ShiftValue };
        }
    }
}
