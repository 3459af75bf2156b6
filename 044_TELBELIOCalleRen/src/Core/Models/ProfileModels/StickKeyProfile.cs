/*
 * Models a 16-byte analog stick section. Parse reads eleven single-byte fields in order: enables,
 * dead zone, flips, mapping, target and edge dead zone. It then hands the remaining bytes to a
 * LinearModule. Serialize writes the same sequence followed by the linear block. KeyName is not
 * part of the bytes and is assigned only after parsing.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Profiles;
using System;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    public class StickKeyProfile : ReversibleBaseModel
    {
        public const int PACKET_LENGTH = 16;
        public StickKeyProfile(string keyName, IEnumerable<byte> rawData) : base(rawData)
        {
            KeyName = keyName;
        }

        public string KeyName { get; set; }

        public bool StickEn { get; set; }
        public bool DeadzoneEn { get; set; }
        public int Deadzone { get; set; }
        public bool MapEn { get; set; }
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        /// <summary>
        /// The KeyMapDefine index the stick is mapped to (SticksModel sets 1 or 2 for a swap).
        /// </summary>
        public int MapValue { get; set; }
        /// <summary>
        /// Converts between MapValue and a key name through KeyMapDefine, so setting the name
        /// rewrites MapValue.
        /// </summary>
        public string MapKeyName
        {
            get
            {
                return KeyMapDefine.GetKey(MapValue);
            }
            set
            {
                MapValue = KeyMapDefine.GetKeyIndex(value);
            }
        }
        public bool TargetEn { get; set; }
        public int TargetValue { get; set; }
        public bool EdgeDeadzoneEn { get; set; }
        public int EdgeDeadzone { get; set; }
        public LinearModule LinearModule { get; set; }

        public override void Parse()
        {
            StickEn = TakeABool();
            DeadzoneEn = TakeABool();
            Deadzone = TakeAInt();
            MapEn = TakeABool();
            FlipX = TakeABool();
            FlipY = TakeABool();
            // The mapping byte is read as an index from 0 to 255.
            MapValue = TakeAInt();
            TargetEn = TakeABool();
            TargetValue = TakeAInt();
            EdgeDeadzoneEn = TakeABool();
            EdgeDeadzone = TakeAInt();
            // The linear block takes the bytes left after the eleven single-byte fields.
            LinearModule = new LinearModule(TakeBytes(LinearModule.PACKET_LENGTH));
        }

        public override IEnumerable<byte> Serialize()
        {
            // Mirrors Parse's order exactly. Bools are written as 0 or 1, and ints keep only their
            // low byte.
            var bytes = new List<byte> {
                Convert.ToByte(StickEn),
                Convert.ToByte(DeadzoneEn),
                (byte)Deadzone,
                Convert.ToByte(MapEn),
                Convert.ToByte(FlipX),
                Convert.ToByte(FlipY),
                (byte)MapValue,
                Convert.ToByte(TargetEn),
                (byte)TargetValue,
                Convert.ToByte(EdgeDeadzoneEn),
                (byte)EdgeDeadzone
            };
            bytes.AddRange(LinearModule.Serialize());
            return bytes;
        }
    }
}
