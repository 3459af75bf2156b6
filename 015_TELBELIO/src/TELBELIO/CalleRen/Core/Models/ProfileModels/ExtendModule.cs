/*
 * Maps a five-byte settings block to four on/off flags and one byte value, reading them in order
 * in Parse and writing them back in the same order in Serialize.
 */
using System;
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class ExtendModule : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 5;

		public ExtendModule(IEnumerable<byte> rawData) : base(rawData, autoParse: true)
		{
		}

		public bool QuickLeftTriggerEn { get; set; }

		public bool QuickRightTriggerEn { get; set; }

		public bool DpadDiagonalLockEn { get; set; }

		public bool SwitchAbxyModule { get; set; }

		public byte StandbyTime { get; set; }

		/// <summary>
		/// Each flag is true only when its byte is exactly 1, so a stored 2 reads as false and is
		/// written back as 0.
		/// </summary>
		public override void Parse()
		{
			QuickLeftTriggerEn = TakeABool();
			QuickRightTriggerEn = TakeABool();
			DpadDiagonalLockEn = TakeABool();
			SwitchAbxyModule = TakeABool();
			StandbyTime = TakeAByte();
		}

		public override IEnumerable<byte> Serialize()
		{
			return new byte[PACKET_LENGTH]
			{
				Convert.ToByte(QuickLeftTriggerEn),
				Convert.ToByte(QuickRightTriggerEn),
				Convert.ToByte(DpadDiagonalLockEn),
				Convert.ToByte(SwitchAbxyModule),
				StandbyTime
			};
		}
	}
}
