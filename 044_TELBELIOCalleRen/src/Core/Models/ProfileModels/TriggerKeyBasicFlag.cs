/*
 * Models a single byte of trigger option bits, where bit 0 is the least significant. Parse reads
 * every flag from that same byte with ReadABit, which never advances the cursor. Serialize packs
 * the eight flags back into one byte.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
    /// <summary>
    /// 8bits:
    /// b0:按键宏
    /// b1:按键死区
    /// b2:按键映射
    /// b3:按键线性游戏
    /// b4-b7: 保留
    /// </summary>
    public class TriggerKeyBasicFlag : ReversibleBaseModel
    {
        public const int PACKET_LENGTH = 1;
        public TriggerKeyBasicFlag(IEnumerable<byte> rawData) : base(rawData)
        {

        }

        public bool KeyTurboEn { get; set; }
        public bool KeyDeadEn { get; set; }
        public bool KeyMapEn { get; set; }
        public bool KeyLinearEn { get; set; }
        public bool Reserve1 { get; set; }
        public bool Reserve2 { get; set; }
        public bool Reserve3 { get; set; }
        public bool Reserve4 { get; set; }

        public override void Parse()
        {
            // Every read targets the same byte. For example, 0x05 sets KeyTurboEn and KeyMapEn and
            // clears all the others.
            KeyTurboEn = ReadABit(0);
            KeyDeadEn = ReadABit(1);
            KeyMapEn = ReadABit(2);
            KeyLinearEn = ReadABit(3);
            Reserve1 = ReadABit(4);
            Reserve2 = ReadABit(5);
            Reserve3 = ReadABit(6);
            Reserve4 = ReadABit(7);
        }

        public override IEnumerable<byte> Serialize()
        {
            // Flags are listed from the field Parse takes from bit 7 (Reserve4) down to the one
            // from bit 0 (KeyTurboEn).
            return new byte[] {
                BitCalc.BoolsToByte(new bool[] {
                    Reserve4,
                    Reserve3,
                    Reserve2,
                    Reserve1,
                    KeyLinearEn,
                    KeyMapEn,
                    KeyDeadEn,
                    KeyTurboEn
                })
            };
        }
    }
}
