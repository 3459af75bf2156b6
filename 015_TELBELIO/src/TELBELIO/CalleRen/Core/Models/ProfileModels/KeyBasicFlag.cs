/*
 * Unpacks one flag byte into eight booleans, one per bit, and packs them back into a single byte.
 */
using System.Collections.Generic;
using TELBELIO.CalleRen.Core.Architecture.Basic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class KeyBasicFlag : ReversibleBaseModel
	{
		public KeyBasicFlag(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public bool KeyTurboEn { get; set; }

		public bool KeyDeadEn { get; set; }

		public bool MapOrMacroEn { get; set; }

		public bool KeyLinearEn { get; set; }

		public bool Reserve0 { get; set; }

		public bool Reserve1 { get; set; }

		public bool Reserve2 { get; set; }

		public bool Reserve3 { get; set; }

		/// <summary>
		/// ReadABit does not advance the read position, so all eight reads look at the same first
		/// byte; bit 0 is KeyTurboEn and bit 7 is Reserve3, and a byte of 0x05 sets only KeyTurboEn
		/// and MapOrMacroEn.
		/// </summary>
		public override void Parse()
		{
			KeyTurboEn = ReadABit(0);
			KeyDeadEn = ReadABit(1);
			MapOrMacroEn = ReadABit(2);
			KeyLinearEn = ReadABit(3);
			Reserve0 = ReadABit(4);
			Reserve1 = ReadABit(5);
			Reserve2 = ReadABit(6);
			Reserve3 = ReadABit(7);
		}

		public override IEnumerable<byte> Serialize()
		{
			// Arguments run from bit 7 down to bit 0, the reverse of the indices read in Parse.
			return new byte[1] { BitCalc.BoolsToByte(Reserve3, Reserve2, Reserve1, Reserve0, KeyLinearEn, MapOrMacroEn, KeyDeadEn, KeyTurboEn) };
		}
	}
}
