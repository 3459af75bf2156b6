/*
 * Reads a shift flag byte and a shift value byte and writes them back in that order; the flag
 * counts as true only for a stored 1.
 */
using System;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class ShiftModule : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 2;

		public bool ShiftEn { get; set; }

		public int ShiftValue { get; set; }

		public ShiftModule(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public override void Parse()
		{
			ShiftEn = TakeABool();
			ShiftValue = TakeAInt();
		}

		public override IEnumerable<byte> Serialize()
		{
			return new byte[PACKET_LENGTH]
			{
				Convert.ToByte(ShiftEn),
				(byte)ShiftValue
			};
		}
	}
}
