/*
 * Models a 10-byte sensor block with one byte per field, in declaration order. Parse reads the
 * fields in that sequence, and Serialize writes them back in the same sequence as single bytes.
 */
using System;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    public class SensorModule : ReversibleBaseModel
    {
        public const int PACKET_LENGTH = 10;

        public SensorModule(IEnumerable<byte> rawData) : base(rawData)
        {

        }

        public byte ModuleFlag { get; set; }
        public bool SensorSwitch { get; set; }
        public int QuickKey { get; set; }
        public int Sensitivity { get; set; }
        public int AntiDeadzone { get; set; }
        public int OriginalData1 { get; set; }
        public int TargetData1 { get; set; }
        public int OriginalData2 { get; set; }
        public int TargetData2 { get; set; }
        public int MapSelection { get; set; }

        public override void Parse()
        {
            ModuleFlag = TakeAByte();
            // True only for a stored 1, and Serialize writes it back as 0 or 1.
            SensorSwitch = TakeABool();
            QuickKey = TakeAInt();
            Sensitivity = TakeAInt();
            AntiDeadzone = TakeAInt();
            OriginalData1 = TakeAInt();
            TargetData1 = TakeAInt();
            OriginalData2 = TakeAInt(); 
            TargetData2 = TakeAInt();
            MapSelection = TakeAInt();

        }

        public override IEnumerable<byte> Serialize()
        {
            // Each int is cast to a byte, keeping only its low 8 bits, so 300 would be written as
            // 44.
            return new byte[] {ModuleFlag,Convert.ToByte(SensorSwitch),(byte)QuickKey,(byte)Sensitivity, (byte)AntiDeadzone,(byte)OriginalData1,(byte)TargetData1,(byte)OriginalData2,(byte)TargetData2,(byte)MapSelection };
        }
    }
}
