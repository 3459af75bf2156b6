/*
 * Reads two motor values, left then right, from two bytes and writes them back in the same order,
 * each cut to a byte, so 300 is written as 44.
 */
using System.Collections.Generic;

namespace TELBELIO.CalleRen.Core.Models.ProfileModels
{
	public class MotorModule : ReversibleBaseModel
	{
		public const int PACKET_LENGTH = 2;

		public int LeftMotorValue { get; set; }

		public int RightMotorValue { get; set; }

		public MotorModule(IEnumerable<byte> rawData)
			: base(rawData, autoParse: true)
		{
		}

		public override void Parse()
		{
			LeftMotorValue = TakeAInt();
			RightMotorValue = TakeAInt();
		}

		public override IEnumerable<byte> Serialize()
		{
			return new byte[PACKET_LENGTH]
			{
				(byte)LeftMotorValue,
				(byte)RightMotorValue
			};
		}
	}
}
